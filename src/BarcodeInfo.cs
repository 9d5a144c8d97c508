/*
 * Two enums: three barcode engine choices and three info-file types, with None as zero.
 */
namespace Belveza.Imaging.Barcode
{
    public enum BarcodeEngineType
    {
        Softek = 0,
        GdPicture = 1,
        ZXing = 2
    }

	public enum BarcodeInfoFileType
	{
		None = 0,
		Text = 1,
		XML  = 2
	}
}
