/*
 * Chooses how ClipPages treats unreadable inputs: throw, record and skip, or insert an error page.
 */
namespace Belveza.Imaging.Barcode
{
    public enum InvalidFileHandling
    {
        ThrowError = 1,
        Skip = 2,
        ReplaceWithErrorPage = 3
    }
}
