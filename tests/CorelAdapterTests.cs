/*
 * Drives CorelAdapter over Document and Page objects built in memory, starting from a two-page
 * document. The tests check each request's result, the JPEG size decoded from the returned Base64,
 * the dirty flag, the restored active page and the cleanup of temporary files.
 */
using System;
using System.Drawing;
using System.IO;
using Circular.CorelDraw.Core;
using Circular.CorelDraw.Corel;
using Corel.Interop.VGCore;
using Xunit;

namespace Circular.CorelDraw.Tests
{
    // Los pedidos del bridge sobre el stand-in de CorelDRAW de stubs/.
    public class CorelAdapterTests
    {
        /// <summary>
        /// While the document is saved, this path is its id.
        /// </summary>
        private const string SavedPath = "/trabajos/afiche.cdr";

        /// <summary>
        /// The fractional width 297.4 tests rounding: it shows up as 297 in the document
        /// description and as 71 pixels in a thumbnail.
        /// </summary>
        private static Document TwoPages(string fullFileName = SavedPath) =>
            new Document("afiche.cdr", fullFileName, new Page("Portada", 210, 297), new Page("Atrás", 297.4, 210));

        /// <summary>
        /// A null document means no document is open.
        /// </summary>
        private static CorelAdapter Adapter(Document doc) =>
            new CorelAdapter(new Application { Version = "25.0.0.230", ActiveDocument = doc });

        /// <summary>
        /// Decodes the Base64 data, checks that the reported byte count matches its length unless
        /// bytes is -1, and returns the image's pixel size.
        /// </summary>
        private static Size JpegSize(string base64, int bytes = -1)
        {
            var data = Convert.FromBase64String(base64);
            if (bytes >= 0) Assert.Equal(data.Length, bytes);
            using (var image = Image.FromStream(new MemoryStream(data))) return image.Size;
        }

        [Fact]
        public void HostInfoAnswersTheApplicationVersion()
        {
            Assert.Equal("25.0.0.230", Adapter(null).HostVersion);
        }

        [Fact]
        public void GetDocumentDescribesSavedAndUnsavedDocuments()
        {
            // The saved document's id is its path, documentKey is null before EnsureDocumentKey
            // runs, and the second page's 297.4 appears as 297.
            var json = BridgeMessage.Serialize(BridgeResponse.Success("7", Adapter(TwoPages()).GetActiveDocument()));
            Assert.Equal("{\"id\":\"7\",\"ok\":true,\"result\":{\"id\":\"/trabajos/afiche.cdr\",\"name\":\"afiche.cdr\"," +
                         "\"documentKey\":null,\"saved\":true,\"pages\":[{\"index\":1,\"name\":\"Portada\",\"width\":210,\"height\":297}," +
                         "{\"index\":2,\"name\":\"Atrás\",\"width\":297,\"height\":210}]},\"error\":null,\"code\":null}", json);

            // With an empty path the id falls back to the title, and Saved is false.
            var unsaved = Adapter(TwoPages("")).GetActiveDocument();
            Assert.Equal("afiche.cdr", unsaved.Id);
            Assert.False(unsaved.Saved);
            Assert.Null(Adapter(null).GetActiveDocument());
        }

        [Fact]
        public void SignatureChangesWithPageNamesAndIsEmptyWithoutDocument()
        {
            var doc = TwoPages();
            var adapter = Adapter(doc);
            var before = adapter.GetActiveDocumentSignature();
            // Unchanged state gives the same signature; renaming page 2 changes it.
            Assert.Equal(before, adapter.GetActiveDocumentSignature());
            doc.Pages[2].Name = "Dorso";
            Assert.NotEqual(before, adapter.GetActiveDocumentSignature());
            Assert.Equal("", Adapter(null).GetActiveDocumentSignature());
        }

        [Fact]
        public void EnsureDocumentKeyStoresOneKeyAndKeepsACleanDocumentClean()
        {
            var doc = TwoPages();
            var adapter = Adapter(doc);
            // Writing a property would mark the document dirty, but the document stays clean; a
            // later call naming another page returns the same key.
            var key = adapter.EnsureDocumentKey(SavedPath, "Atrás");
            Assert.True(DocumentKeys.IsValid(key));
            Assert.False(doc.Dirty);
            Assert.Equal(key, adapter.EnsureDocumentKey(SavedPath, "Portada"));
            Assert.Equal(key, adapter.GetActiveDocument().DocumentKey);

            // A wrong id gives DocumentChanged, and a blank page name gives PageNameRequired.
            var fails = Assert.Throws<HostException>(() => adapter.EnsureDocumentKey("/otro.cdr", "Portada"));
            Assert.Equal(PageGuard.DocumentChanged, fails.Code);
            fails = Assert.Throws<HostException>(() => adapter.EnsureDocumentKey(SavedPath, " "));
            Assert.Equal(PageGuard.PageNameRequired, fails.Code);
        }

        [Fact]
        public void ExportPageExportsTheNamedPageAndLeavesNothingBehind()
        {
            // The document is unsaved, so its id is the title; page 2 is activated to check that
            // the export restores it.
            var doc = TwoPages("");
            var adapter = Adapter(doc);
            var key = adapter.EnsureDocumentKey("afiche.cdr", "Portada");
            doc.Pages[2].Activate();
            // Temporary JPEGs are counted before the export and again after, to confirm the file
            // was deleted.
            var leftovers = Directory.GetFiles(Path.GetTempPath(), "circular-*.jpg").Length;

            var page = adapter.ExportPage(1, "Portada", 600, 90, key, "afiche.cdr");
            // 210×297 fitted to 600 gives a height of 600 and a width of 210 × 600 / 297 ≈ 424.2,
            // which becomes 424.
            Assert.Equal(new Size(424, 600), new Size(page.Width, page.Height));
            Assert.Equal(new Size(424, 600), JpegSize(page.Base64, page.Bytes));
            Assert.Same(doc.Pages[2], doc.ActivePage);
            Assert.Equal(leftovers, Directory.GetFiles(Path.GetTempPath(), "circular-*.jpg").Length);
            // Quality 10 yields different bytes than quality 90; a null expected id is accepted.
            Assert.NotEqual(page.Base64, adapter.ExportPage(1, "Portada", 600, 10, key, null).Base64);

            // A key different from the stored one fails with DocumentChanged.
            var fails = Assert.Throws<HostException>(() => adapter.ExportPage(1, "Portada", 600, 90, new string('0', 32), null));
            Assert.Equal(PageGuard.DocumentChanged, fails.Code);
            // Page 2 is "Atrás", so asking for "Portada" at index 2 fails.
            fails = Assert.Throws<HostException>(() => adapter.ExportPage(2, "Portada", 600, 90, key, null));
            Assert.Equal(PageGuard.DocumentChanged, fails.Code);
        }

        [Fact]
        public void ExportThumbnailsExportsTheAskedPagesThatExist()
        {
            var adapter = Adapter(TwoPages());
            // Null indexes export every page in order; DocumentId is the saved path.
            var all = adapter.ExportThumbnails(100, null);
            Assert.Equal(SavedPath, all.DocumentId);
            Assert.Equal(new[] { "Portada", "Atrás" }, Array.ConvertAll(all.Thumbnails, t => t.Name));
            // 297.4×210 at 100 gives 100 × 210 / 297.4 ≈ 70.6, which becomes 71.
            Assert.Equal(new Size(100, 71), JpegSize(all.Thumbnails[1].Base64));

            // Index 5 has no page and is skipped without an error.
            var some = adapter.ExportThumbnails(100, new[] { 2, 5 });
            Assert.Equal("Atrás", Assert.Single(some.Thumbnails).Name);
        }

        [Fact]
        public void DocumentRequestsFailWithoutADocument()
        {
            // Each document request throws DocumentChanged when no document is open.
            var adapter = Adapter(null);
            foreach (var request in new Action[]
            {
                () => adapter.EnsureDocumentKey(null, "Portada"),
                () => adapter.ExportPage(1, "Portada", 600, 90, null, null),
                () => adapter.ExportThumbnails(100, null)
            })
                Assert.Equal(PageGuard.DocumentChanged, Assert.Throws<HostException>(request).Code);
        }
    }
}
