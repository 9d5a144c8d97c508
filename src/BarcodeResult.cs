/*
 * Holds the outcome of reading one file: accepted and rejected barcodes, the file name, the
 * postbox line and a duration. It can be saved as XML beside the file, into a folder, or to a
 * given path.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Belveza.Imaging.Barcode
{
	[ComVisible(true)]
	[Guid("3DFC2F51-B194-4f95-808B-4D02A14F4E52")]
	[XmlRoot("barcoderesult")]
	public class BarcodeResult
	{
		private BarcodeCollection m_barcodes = new BarcodeCollection();

		private BarcodeCollection m_otherBarcodes = new BarcodeCollection();

		private string m_fileName = string.Empty;

		/// <summary>
		/// -1 marks results not taken from a postbox; ReadFromELOPostbox sets the real line.
		/// </summary>
		private int m_postboxLineId = -1;

		private int m_duration;

		public void SaveToXml()
		{
			// scan\a.tif is saved as scan\a.xml.
			SaveToXmlFile(Path.Combine(Path.GetDirectoryName(m_fileName), Path.GetFileNameWithoutExtension(m_fileName) + ".xml"));
		}

		public void SaveToXmlDir(string dirName)
		{
			SaveToXmlFile(Path.Combine(dirName, Path.GetFileNameWithoutExtension(m_fileName) + ".xml"));
		}

		public void SaveToXmlFile(string fileName)
		{
			// FileMode.Create overwrites any existing file.
			var serializer = new XmlSerializer(typeof(BarcodeResult));
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				serializer.Serialize(fs, this);
				fs.Flush();
			}
		}

		/// <summary>
		/// A get-only collection; XmlSerializer adds to it when reading XML back.
		/// </summary>
		[XmlArray("barcodes")]
		[XmlArrayItem("barcode")]
		public BarcodeCollection Barcodes
		{
			get
			{
				return m_barcodes;
			}
		}

		[XmlElement("filename")]
		public string FileName
		{
			get
			{
				return this.m_fileName;
			}
			set
			{
				this.m_fileName = value;
			}
		}

		[XmlArray("otherbarcodes")]
		[XmlArrayItem("otherbarcode")]
		public BarcodeCollection OtherBarcodes
		{
			get
			{
				return this.m_otherBarcodes;
			}
		}

		[XmlElement("postboxlineid")]
		public int PostboxLineId
		{
			get
			{
				return this.m_postboxLineId;
			}
			set
			{
				this.m_postboxLineId = value;
			}
		}

		/// <summary>
		/// It has no XML attribute, so it is written as a Duration element.
		/// </summary>
		public int Duration
		{
			get
			{
				return this.m_duration;
			}
			set
			{
				this.m_duration = value;
			}
		}

		public override string ToString()
		{
			return this.FileName;
		}
	}
}
