namespace Circular.CorelDraw.Core
{
    public static class DocumentIdentity
    {
        /// <summary>
        /// Identidad estable del documento: la ruta completa si está guardado,
        /// el título si es "Unsaved-N-0".
        /// </summary>
        public static string Of(string fullFileName, string title)
        {
            // Null or empty path means unsaved, so the title stands in as the identity.
            return string.IsNullOrEmpty(fullFileName) ? title : fullFileName;
        }
    }
}
