using System;

namespace Circular.CorelDraw.Core
{
    public static class ExportSizing
    {
        // Tope por lado: evita exportes absurdos.
        public const int MaxSide = 6000;

        /// <summary>
        /// Calcula el tamaño de export para que la página quepa en maxSide por su
        /// lado más grande, preservando el aspecto. maxSide se acota a MaxSide.
        /// </summary>
        public static (int width, int height) Fit(double pageWidth, double pageHeight, int maxSide)
        {
            // Zero or negative sizes would divide by zero or flip the aspect, so they are rejected
            // up front.
            if (pageWidth <= 0 || pageHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(pageWidth), "La página no tiene tamaño.");

            // Clamped to 1..6000; a request of 0 or negative exports a 1-pixel side.
            maxSide = Math.Max(1, Math.Min(MaxSide, maxSide));
            // Example: page 200x100 with maxSide 1000 gives scale 5, so 1000x500.
            double scale = maxSide / Math.Max(pageWidth, pageHeight);
            int w = Math.Max(1, (int)Math.Round(pageWidth * scale, MidpointRounding.AwayFromZero));
            // Very thin pages never round to zero, e.g. 6000x1 at 100 gives 100x1, not 100x0.
            int h = Math.Max(1, (int)Math.Round(pageHeight * scale, MidpointRounding.AwayFromZero));
            return (w, h);
        }
    }
}
