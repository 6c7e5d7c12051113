using System;
using System.Collections.Generic;

namespace Circular.CorelDraw.Core
{
    /// <summary>
    /// Reglas de seguridad para exportar una página. Un cambio entre que el panel
    /// consulta y CorelDRAW exporta tiene que convertirse en error, no en una
    /// imagen de otro documento o repetida por página.
    /// </summary>
    public static class PageGuard
    {
        public const string DocumentChanged = "DOCUMENT_CHANGED";
        public const string DuplicatePageName = "DUPLICATE_PAGE_NAME";
        public const string PageNameRequired = "PAGE_NAME_REQUIRED";

        /// <summary>Número de página (1-based) de la página con ese nombre exacto.
        /// Varias páginas pueden compartir nombre en Corel; se pide desambiguar
        /// antes de exportar en vez de elegir una silenciosamente.</summary>
        public static int FindPage(IReadOnlyList<string> pageNames, string name)
        {
            // Blank names are rejected because they cannot identify a page.
            if (string.IsNullOrWhiteSpace(name))
                throw new HostException("Poné un nombre a la página para publicarla.", PageNameRequired);
            var found = 0;
            for (var i = 0; i < pageNames.Count; i++)
            {
                // Exact, case-sensitive match; "Page" and "page" are different pages.
                if (!string.Equals(pageNames[i], name, StringComparison.Ordinal)) continue;
                // A second match fails even when the first is the one wanted, so the wrong page is
                // never exported.
                if (found != 0)
                    throw new HostException(
                        "Hay dos páginas llamadas «" + name + "». Cambiale el nombre a una para publicarla.",
                        DuplicatePageName);
                found = i + 1;
            }
            if (found == 0) throw Missing(name);
            return found;
        }

        /// <summary>Verifica que en esa posición exacta siga la página con ese
        /// nombre (y que nadie más lo comparta).</summary>
        public static void VerifyPageAt(IReadOnlyList<string> pageNames, int index, string name)
        {
            // A moved page is reported the same way as a deleted one, so the panel refreshes.
            if (FindPage(pageNames, name) != index) throw Missing(name);
        }

        public static void VerifyDocument(string actualId, string actualKey,
                                          string expectedId, string expectedKey)
        {
            // A null expectation skips that check; when both are null, any document passes.
            bool sameFile = expectedId == null
                || string.Equals(actualId, expectedId, StringComparison.Ordinal);
            bool sameKey = expectedKey == null
                || string.Equals(actualKey, expectedKey, StringComparison.Ordinal);
            if (!sameFile || !sameKey)
                throw new HostException(
                    "Cambiaste de documento. Volvé al archivo y publicá de nuevo.",
                    DocumentChanged);
        }

        /// <summary>
        /// Uses DocumentChanged so the panel treats a vanished page as a stale document.
        /// </summary>
        private static HostException Missing(string name) =>
            new HostException("La página «" + name + "» ya no existe en el documento. Tocá Actualizar.", DocumentChanged);
    }
}
