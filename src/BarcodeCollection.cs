/*
 * A list of Barcode objects under its own type name, which BarcodeResult uses for both of its
 * barcode lists.
 */
using System.Collections.Generic;

namespace Belveza.Imaging.Barcode
{
	public class BarcodeCollection : List<Barcode>
	{
		public BarcodeCollection()
		{
		}
	}
}
