/*
 * COM-visible bit flags that callers combine with bitwise OR; Default, being zero, sets none.
 */
using System;
using System.Runtime.InteropServices;

namespace Belveza.Imaging.Barcode
{
    [ComVisible(true), Flags]
    public enum AppendPagesMode
    {
        Default = 0,
        QueryBarcode = 1,
        ClipPages = 2,
        ValidateBarcode = 4,
        WriteToKeywording = 8        
    }
}
