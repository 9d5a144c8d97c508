/*
 * Holds one recognized barcode with its text, symbology type, page, position and read direction,
 * and serializes to XML as a barcode element. Equality, hashing and ordering all go by the text
 * alone, ignoring case.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Belveza.Imaging.BarcodeLegacy;

namespace Belveza.Imaging.Barcode
{
	[ComVisible(true)]
	[Guid("9FBD32C3-5052-400b-AC86-6F1FF8AD7D0A")]
	[XmlRoot("barcode")]
	public class Barcode : System.IComparable<Barcode>, IEquatable<Barcode>
	{
		[XmlElement("direction")]
		public BarcodeReadDirection Direction { get; set; }

		[XmlElement("pageindex")]
		public int PageIndex { get; set; }

		[XmlElement("rectangle")]
		public Rectangle Rectangle { get; set; }

		[XmlElement("text")]
		public String Text { get; set; }

		[XmlElement("type")]
		public String Type { get; set; }

		/// <summary>
		/// Compares the other barcode's text against this one, so a sorted list runs in descending
		/// text order: "b" comes before "a". A null argument returns -1, so this barcode sorts
		/// ahead of it.
		/// </summary>
		public int CompareTo(Barcode obj)
		{
			if (obj != null)
			{
				return String.Compare(obj.Text, this.Text, true);
			}
			else
			{
				return -1;
			}
		}

		public bool Equals(Barcode other)
		{
			return this.CompareTo(other) == 0;
		}

		/// <summary>
		/// Hashes the text as Equals compares it, so equal barcodes meet in sets and as keys.
		/// </summary>
		public override int GetHashCode()
		{
			return Text == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Text);
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
