/*
 * Holds one exported page: Base64 data plus Width, Height and Bytes.
 */
namespace Circular.CorelDraw.Corel
{
    public sealed class ExportedPage
    {
        public string Base64 { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Bytes { get; set; }
    }
}
