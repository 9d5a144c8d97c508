/*
 * Describes one page of an input file, and shows it as the file name plus page index.
 */
using System.IO;

namespace Belveza.Imaging.Barcode
{
	public class BarcodePage
	{
		public bool IsBlank { get; set; }

		public int PageIndex { get; set; }

		public string FileName { get; set; }

		public int? Rotation { get; set; }

		/// <summary>
		/// FileName scan.pdf with PageIndex 2 gives scan.pdf:2. A PageIndex of 0 or below shows the
		/// file name alone.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string res = Path.GetFileName(FileName);
				if (PageIndex > 0) res += ":" + PageIndex.ToString();
				return res;
			}
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
