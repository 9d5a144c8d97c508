namespace Belveza.Imaging.Barcode
{
    /// <summary>
    /// Reports the progress while reading barcodes from a list of files
    /// </summary>
    public delegate void BarcodeReadProgressHandler(object sender, int fileIndex, int fileCount);
}
