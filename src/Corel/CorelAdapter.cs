/*
 * Reads the active CorelDRAW document for the bridge and exports its pages as Base64 JPEG data.
 * Each request takes the active document through RequireDocument, then through the PageGuard
 * checks on the document id, the stored key and the page name, before it reads or exports
 * anything. The document key lives in the document's own property store: EnsureDocumentKey creates
 * it once without changing the dirty flag, and ExportPage refuses to run unless the stored key
 * matches the expected one. ExportJpeg briefly activates the requested page, exports it to a
 * temporary file, reads the bytes back, and then restores the user's page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Circular.CorelDraw.Core;
using Corel.Interop.VGCore;

namespace Circular.CorelDraw.Corel
{
    /// <summary>
    /// Lo que el bridge le pide a CorelDRAW, sobre el Application que recibe el
    /// docker. Las reglas viven en Core; acá solo se lee y se escribe el documento.
    /// </summary>
    public sealed class CorelAdapter
    {
        // Dónde guarda el documento su llave: en su property store, con el archivo.
        private const string KeyProperty = "Circular.DocumentKey";
        /// <summary>
        /// Slot id that goes with KeyProperty in the property indexer, so reads and writes must use
        /// the same name and id pair.
        /// </summary>
        private const int KeyPropertyId = 0;

        /// <summary>
        /// Quality used for every thumbnail; ExportJpeg turns it into a compression of 100 - 80 =
        /// 20.
        /// </summary>
        private const int ThumbnailQuality = 80;

        private readonly Application _app;

        public CorelAdapter(Application app)
        {
            _app = app;
        }

        public string HostVersion => _app.Version;

        /// <summary>
        /// Returns null when no document is open instead of throwing. Page sizes are rounded, so a
        /// width of 297.4 is reported as 297.
        /// </summary>
        public DocumentInfo GetActiveDocument()
        {
            var doc = _app.ActiveDocument;
            if (doc == null) return null;
            var pages = new PageInfo[doc.Pages.Count];
            // The Pages collection is 1-based, so the loop runs from 1 to Count and stores page i
            // at slot i - 1.
            for (var i = 1; i <= pages.Length; i++)
            {
                var page = doc.Pages[i];
                pages[i - 1] = new PageInfo
                {
                    Index = i,
                    Name = page.Name,
                    Width = (int)Math.Round(page.SizeWidth),
                    Height = (int)Math.Round(page.SizeHeight)
                };
            }
            return new DocumentInfo
            {
                Id = IdOf(doc),
                Name = doc.Title,
                DocumentKey = StoredKey(doc),
                Saved = IsSaved(doc),
                Pages = pages
            };
        }

        /// <summary>
        /// Builds a signature from the id, title, saved state and page names, so renaming a page
        /// changes it; returns "" when no document is open.
        /// </summary>
        public string GetActiveDocumentSignature()
        {
            var doc = _app.ActiveDocument;
            return doc == null ? "" : DocumentSignature.Light(IdOf(doc), doc.Title, IsSaved(doc), PageNames(doc));
        }

        public string EnsureDocumentKey(string documentId, string pageName)
        {
            var doc = RequireDocument();
            // Passes null for both the stored and expected keys, so only the document id is
            // compared; an id for another document throws DocumentChanged.
            PageGuard.VerifyDocument(IdOf(doc), null, documentId, null);
            // The page name must exist exactly once and match case: a blank name gives
            // PageNameRequired, a repeated name gives DuplicatePageName.
            PageGuard.FindPage(PageNames(doc), pageName);
            var key = StoredKey(doc);
            // A valid key that already exists is returned without writing, so repeated calls give
            // the same key.
            if (key != null) return key;
            // Guardar la llave no es un cambio del usuario: un documento limpio sigue limpio.
            return CleanState.Keep(() => doc.Dirty, dirty => doc.Dirty = dirty, () =>
            {
                // Runs only when no valid key is stored; CleanState.Keep puts back the previous
                // dirty flag after the write, even if the write throws.
                var created = DocumentKeys.New();
                doc.Properties[KeyProperty, KeyPropertyId] = created;
                return created;
            });
        }

        public ExportedPage ExportPage(int index, string pageName, int maxSide, int quality,
                                       string expectedKey, string expectedId)
        {
            var doc = RequireDocument();
            // Checks both the id and the stored key, so an export for a document whose key differs
            // from expectedKey fails before anything is rendered.
            PageGuard.VerifyDocument(IdOf(doc), StoredKey(doc), expectedId, expectedKey);
            // index is 1-based and must still carry pageName, so a reordered or renamed page fails
            // here.
            PageGuard.VerifyPageAt(PageNames(doc), index, pageName);
            var page = doc.Pages[index];
            // Fits the page inside maxSide while keeping the aspect ratio: for example, 210×297 at
            // 600 gives 424×600.
            var size = ExportSizing.Fit(page.SizeWidth, page.SizeHeight, maxSide);
            var jpeg = ExportJpeg(doc, page, size.width, size.height, quality);
            return new ExportedPage
            {
                Base64 = Convert.ToBase64String(jpeg),
                Width = size.width,
                Height = size.height,
                Bytes = jpeg.Length
            };
        }

        public ThumbnailBatch ExportThumbnails(int maxSide, int[] indexes)
        {
            var doc = RequireDocument();
            var count = doc.Pages.Count;
            var thumbnails = new List<ThumbnailInfo>();
            // A null indexes array means every page, 1 through Count, in document order.
            foreach (var i in indexes ?? Enumerable.Range(1, count).ToArray())
            {
                if (i < 1 || i > count) continue;   // índice sin página
                var page = doc.Pages[i];
                var size = ExportSizing.Fit(page.SizeWidth, page.SizeHeight, maxSide);
                thumbnails.Add(new ThumbnailInfo
                {
                    Name = page.Name,
                    Base64 = Convert.ToBase64String(ExportJpeg(doc, page, size.width, size.height, ThumbnailQuality))
                });
            }
            // No id or key check is done here; DocumentId is returned so the caller can tell which
            // document the thumbnails belong to.
            return new ThumbnailBatch { DocumentId = IdOf(doc), Thumbnails = thumbnails.ToArray() };
        }

        /// <summary>
        /// A missing document is reported with the DocumentChanged code, the same code as a
        /// mismatched document.
        /// </summary>
        private Document RequireDocument()
        {
            var doc = _app.ActiveDocument;
            if (doc == null)
                throw new HostException("No hay ningún documento abierto en CorelDRAW.", PageGuard.DocumentChanged);
            return doc;
        }

        /// <summary>
        /// A saved document is identified by its file path; an unsaved one, whose path is empty, by
        /// its title.
        /// </summary>
        private static string IdOf(Document doc) => DocumentIdentity.Of(doc.FullFileName, doc.Title);

        // Guardado = tiene archivo en disco.
        private static bool IsSaved(Document doc) => !string.IsNullOrEmpty(doc.FullFileName);

        /// <summary>
        /// A value that is not a string, or not in the key format, counts as no key, so
        /// EnsureDocumentKey writes a fresh one.
        /// </summary>
        private static string StoredKey(Document doc)
        {
            var key = doc.Properties[KeyProperty, KeyPropertyId] as string;
            return DocumentKeys.IsValid(key) ? key : null;
        }

        /// <summary>
        /// Produces a zero-based name array from the 1-based collection, so names[i] belongs to
        /// page i + 1.
        /// </summary>
        private static string[] PageNames(Document doc)
        {
            var names = new string[doc.Pages.Count];
            for (var i = 0; i < names.Length; i++) names[i] = doc.Pages[i + 1].Name;
            return names;
        }

        // ExportBitmap exporta la página activa: se activa la pedida y al
        // terminar vuelve la que tenía el usuario. El archivo temporal no queda.
        private static byte[] ExportJpeg(Document doc, Page page, int width, int height, int quality)
        {
            // A fresh GUID in each name keeps every export in its own temporary file.
            var path = Path.Combine(Path.GetTempPath(), "circular-" + Guid.NewGuid().ToString("N") + ".jpg");
            // Saved before activating the requested page so the finally block can restore it.
            var active = doc.ActivePage;
            try
            {
                page.Activate();
                dynamic filter = doc.ExportBitmap(path, cdrFilter.cdrJPEG, cdrExportRange.cdrCurrentPage,
                                                  cdrImageType.cdrRGBColorImage, width, height);
                // El filtro JPEG de Corel toma compresión, no calidad.
                filter.Compression = 100 - quality;
                // Finish writes the file, so it must run before the file is read; quality 90
                // becomes compression 10.
                filter.Finish();
                return File.ReadAllBytes(path);
            }
            finally
            {
                // Runs even when the export throws. The null check covers a document with no
                // active page, and the file is deleted in every case.
                active?.Activate();
                File.Delete(path);
            }
        }
    }
}
