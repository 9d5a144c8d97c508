/*
 * Contract for a recognition engine: ReadFromFile scans one file and returns a count, and
 * GetBarcode and GetBarcodeString then fetch the hits by index.
 */
using System;
using System.Linq;

namespace Belveza.Imaging.Barcode
{
	public abstract class BarcodeEngine : IDisposable
	{
		public abstract void Dispose();

		public abstract Barcode GetBarcode(int idx);

		public abstract string GetBarcodeString(int idx);

		/// <summary>
		/// Lists only direct subclasses declared in this same assembly; deeper descendants are
		/// skipped.
		/// </summary>
		public static Type[] GetBarcodeEngines()
		{
			return typeof(BarcodeEngine).Assembly.GetTypes().Where(i => i.BaseType != null && i.BaseType.Equals(typeof(BarcodeEngine))).ToArray();
		}

		public abstract int ReadFromFile(string fileName);
	}
}
