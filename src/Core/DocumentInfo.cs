namespace Circular.CorelDraw.Core
{
    /// <summary>
    /// Index is 1-based; Width and Height are whole document units, so fractional sizes are lost.
    /// </summary>
    public sealed class PageInfo
    {
        public int Index { get; set; }        // 1-based, como la API de Corel
        public string Name { get; set; }
        public int Width { get; set; }        // unidades del documento
        public int Height { get; set; }
    }

    public sealed class DocumentInfo
    {
        /// <summary>
        /// Compared ordinally by PageGuard.VerifyDocument against expectedId.
        /// </summary>
        public string Id { get; set; }        // fullpath si está guardado, título si no
        public string Name { get; set; }
        public string DocumentKey { get; set; }
        public bool Saved { get; set; }
        public PageInfo[] Pages { get; set; }
    }

    public sealed class ThumbnailInfo
    {
        public string Name { get; set; }
        public string Base64 { get; set; }
    }

    public sealed class ThumbnailBatch
    {
        /// <summary>
        /// Lets the panel drop thumbnails that arrive after the active document changed.
        /// </summary>
        public string DocumentId { get; set; }   // con qué documento se generaron
        public ThumbnailInfo[] Thumbnails { get; set; }
    }
}
