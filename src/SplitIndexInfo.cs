/*
 * Mutable holder pairing a page index with a skip flag.
 */
using System;

namespace Belveza.Imaging.Barcode
{
    public class SplitIndexInfo
    {
        public int PageIndex { get; set; }
        public Boolean SkipPage { get; set; }
    }
}
