namespace Belveza.Imaging.BarcodeLegacy
{
    /// <summary>
    /// Direction in which a barcode was read; the values are those the reader reports.
    /// </summary>
    public enum BarcodeReadDirection
    {
        /// <summary>
        /// Left to right.
        /// </summary>
        Horizontal = 1,
        /// <summary>
        /// Top to bottom: the page is turned a quarter.
        /// </summary>
        Vertical = 2,
        /// <summary>
        /// Right to left: the page is upside down.
        /// </summary>
        ForwardInverted = 4,
        /// <summary>
        /// Bottom to top.
        /// </summary>
        ReverseInverted = 8
    }
}
