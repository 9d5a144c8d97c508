/*
 * Output file format choice, with Auto as the zero default.
 */
namespace Belveza.Imaging.Barcode
{
    public enum OutputFormat
    {
        Auto = 0,
        TIF = 1,
        PDF = 2
    }
}
