/*
 * Holds two compile-time constants shared across the namespace: a raster DPI default and a
 * confidence threshold.
 */
namespace Belveza.Imaging.Barcode
{
    public static class GlobalConstants
    {
        public const    float   RASTER_DEFAULT_DPI = 200.0f;
        public const double BLANK_PAGES_CONFIDENCE = 99.7;
    }
}
