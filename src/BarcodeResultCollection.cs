/*
 * A list of per-file results with a lookup by file name.
 */
using System.Collections.Generic;

namespace Belveza.Imaging.Barcode
{
	public class BarcodeResultCollection : List<BarcodeResult>
	{
		/// <summary>
		/// Returns the first result whose FileName equals the argument ignoring case, or null.
		/// </summary>
		public BarcodeResult GetByFileName(string fileName)
		{
			BarcodeResult res = null;
			foreach (BarcodeResult r in this)
			{
				if (string.Compare(r.FileName, fileName, true) == 0)
				{
					res = r;
					break;
				}
			}
			return res;
		}
	}
}
