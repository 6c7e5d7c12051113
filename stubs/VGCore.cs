// Stand-in de la biblioteca de tipos de CorelDRAW (Corel.Interop.VGCore), que
// instala CorelDRAW y ningún registro sirve. No es CorelDRAW: tiene solo los
// miembros que llaman CorelAdapter y los tests, para compilar y correr el
// add-on sin CorelDRAW. ExportBitmap no dibuja el arte: escribe un JPEG en
// blanco del tamaño y la calidad pedidos.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Corel.Interop.VGCore
{
    public enum cdrFilter { cdrJPEG }
    public enum cdrExportRange { cdrCurrentPage }
    public enum cdrImageType { cdrRGBColorImage }

    public class Application
    {
        public string Version { get; set; }
        public Document ActiveDocument { get; set; }
    }

    public class Document
    {
        public Document(string title, string fullFileName, params Page[] pages)
        {
            Title = title;
            FullFileName = fullFileName ?? "";
            foreach (var page in pages) page.Parent = this;
            Pages = new Pages(pages);
            ActivePage = pages.FirstOrDefault();
            Properties = new Properties(this);
        }

        public string Title { get; set; }
        public string FullFileName { get; set; }   // "" mientras no está guardado
        public bool Dirty { get; set; }
        public Pages Pages { get; }
        public Page ActivePage { get; internal set; }
        public Properties Properties { get; }

        // cdrCurrentPage: exporta la página activa cuando el filtro termina.
        public ExportFilter ExportBitmap(string FileName, cdrFilter Filter, cdrExportRange Range,
                                         cdrImageType ImageType, int Width, int Height) =>
            new ExportFilter(FileName, Width, Height);
    }

    public class Pages
    {
        private readonly Page[] _pages;

        internal Pages(Page[] pages) { _pages = pages; }

        public int Count => _pages.Length;
        public Page this[int index] => _pages[index - 1];   // 1-based
    }

    public class Page
    {
        public Page(string name, double sizeWidth, double sizeHeight)
        {
            Name = name;
            SizeWidth = sizeWidth;
            SizeHeight = sizeHeight;
        }

        internal Document Parent { get; set; }
        public string Name { get; set; }
        public double SizeWidth { get; }
        public double SizeHeight { get; }

        public void Activate() => Parent.ActivePage = this;
    }

    public class Properties
    {
        private readonly Document _document;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal Properties(Document document) { _document = document; }

        // Escribir una propiedad ensucia el documento, como cualquier cambio.
        public object this[string Name, int ID]
        {
            get { object value; return _values.TryGetValue(Name + "#" + ID, out value) ? value : null; }
            set { _values[Name + "#" + ID] = value; _document.Dirty = true; }
        }
    }

    public class ExportFilter
    {
        private readonly string _fileName;
        private readonly int _width, _height;

        internal ExportFilter(string fileName, int width, int height)
        {
            _fileName = fileName;
            _width = width;
            _height = height;
        }

        // Compresión JPEG de 0 a 100: la calidad es 100 - Compression.
        public int Compression { get; set; }

        public void Finish()
        {
            var jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var bitmap = new Bitmap(_width, _height))
            using (var parameters = new EncoderParameters(1))
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.White);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, 100L - Compression);
                bitmap.Save(_fileName, jpeg, parameters);
            }
        }
    }
}
