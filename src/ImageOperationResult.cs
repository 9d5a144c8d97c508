/*
 * Flags that ClipPages ORs into its options' Result; zero means neither was set.
 */
using System;

namespace Belveza.Imaging.Barcode
{
	[Flags]
    public enum ImageOperationResult
    {
        NoError = 0,
        InvalidFilesFound = 1,
        ErrorPagesInserted = 2
    }
}
