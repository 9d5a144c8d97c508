/*
 * Adapts the SoftekBarcodeNet reader to BarcodeEngine, configured from an XML profile that is
 * found by file, by name beside the assembly, or as an embedded resource. ReadFromFile must run
 * before GetBarcode or GetBarcodeString, which take one-based indices. PDFs are rendered page by
 * page and their barcodes collected into m_barcodes, because the reader only holds results for the
 * last bitmap it scanned. For other files m_barcodes stays null and the getters query the reader
 * directly.
 */
using log4net;

using SoftekBarcodeNet;

using Belveza.Imaging.Barcode;
using Belveza.Imaging.BarcodeLegacy;
using Belveza.Imaging.DX;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Belveza.Imaging.BarcodecodeLib.Engines
{
	public class SoftekBarcodeEngine : BarcodeEngine
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string m_profileName = null;

		private string m_profileFileName = null;

		private SoftekBarcodeNet.BarcodeReader m_reader = null;

		/// <summary>
		/// Null means the reader holds the current results; non-null means it holds the collected
		/// PDF barcodes.
		/// </summary>
		private List<Barcode.Barcode> m_barcodes = null;

		/// <summary>
		/// The resolution for rendering PDF pages, replaced by the constructor's renderDPI when one
		/// is given.
		/// </summary>
		private float m_renderDPI = GlobalConstants.RASTER_DEFAULT_DPI;

		public SoftekBarcodeEngine(string profileName, string profileFileName, float? renderDPI = null)
		{
			m_profileName = profileName;
			m_profileFileName = profileFileName;
			if (renderDPI.HasValue)
				m_renderDPI = renderDPI.Value;
			Init();
		}

		/// <summary>
		/// Drops the reader, after which ReadFromFile and the reader-backed getters can no longer
		/// work.
		/// </summary>
		public override void Dispose()
		{
			if (m_reader != null)
			{
				if (m_reader != null)
				{
					((IDisposable)m_reader).Dispose();
				}
				m_reader = null;
			}
		}

		public override string GetBarcodeString(int idx)
		{
			if (m_barcodes != null)
			{
				return m_barcodes[idx - 1].Text;
			}
			else
			{
				return m_reader.GetBarString(idx).Trim();
			}
		}

		public override Belveza.Imaging.Barcode.Barcode GetBarcode(int idx)
		{
			if (m_barcodes != null)
			{
				return m_barcodes[idx - 1];
			}
			else
			{
				Belveza.Imaging.Barcode.Barcode bc = new Belveza.Imaging.Barcode.Barcode
				{
					Text = m_reader.GetBarString(idx).Trim(),
					Rectangle = m_reader.GetBarStringRect(idx),
					PageIndex = m_reader.GetBarStringPage(idx),
					Direction = (BarcodeReadDirection)m_reader.GetBarStringDirection(idx),
					Type = m_reader.GetBarStringType(idx)
				};
				return bc;
			}
		}

		public override int ReadFromFile(string fileName)
		{
			string ext = System.IO.Path.GetExtension(fileName).ToLower();
			// Cleared first so that the page scans below read from the reader, and the getters
			// don't return a previous PDF's list.
			m_barcodes = null;

			if (log.IsInfoEnabled) log.InfoFormat("Reading barcodes from file {0} ...", fileName);

			if (ext.CompareTo(".pdf") == 0)
			{
				List<Barcode.Barcode> coll = new List<Barcode.Barcode>();
				using (DevExpressImageFileHandle h = new DevExpressImageFileHandle(fileName))
				{
					int totalPageCount = h.GetPageCount();
					for (int i = 0; i < h.GetPageCount(); i++)
					{
						if (log.IsInfoEnabled) log.InfoFormat("Processing page {0} of {1} ...", i, totalPageCount);
						h.SelectPage(i);
						using (BitmapHandle bh = h.GetPageImage(m_renderDPI))
						{
							int barcodeCount = m_reader.ScanBarCodeFromBitmap(bh.Bitmap);
							for (int j = 0; j < barcodeCount; j++)
							{
								// m_barcodes is still null here, so GetBarcode builds each barcode
								// from the page just scanned. The page number is then set
								// one-based from the loop.
								Barcode.Barcode bc = this.GetBarcode(j + 1);
								bc.PageIndex = i + 1;
								coll.Add(bc);
							}
						}
					}
				}
				m_barcodes = coll;
				return coll.Count;
			}
			else
			{
				// Other files are scanned whole by the reader, which keeps the results for the
				// getters.
				return m_reader.ScanBarCode(fileName);
			}
		}

		/// <summary>
		/// Scans an in-memory bitmap; the getters then read the reader's results.
		/// </summary>
		public int ReadFromBitmap(Bitmap bmp)
		{
			m_barcodes = null;
			return m_reader.ScanBarCodeFromBitmap(bmp);
		}

		/// <summary>
		/// An explicit ProfileFileName must exist or FileNotFoundException is thrown. Otherwise the
		/// profile is Profiles\&lt;name&gt;.xml beside the assembly, or else the embedded resource
		/// for the name copied to a fixed temp file that each such call overwrites.
		/// </summary>
		protected void Init()
		{
			string dllDirectory = Path.GetDirectoryName(this.GetType().Assembly.Location);

			string profileFile = m_profileFileName;

			if (string.IsNullOrEmpty(profileFile))
			{
				profileFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Profiles\\" + m_profileName + ".xml");
				if (!File.Exists(profileFile))
				{
					profileFile = Path.Combine(Path.GetTempPath(), "sys.bcd.defaultsettings.xml");
					Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Belveza.Imaging.Barcode.Xml.Profiles." + m_profileName + ".xml");
					if (s == null) throw new FileNotFoundException(string.Format("Profile {0} not found!", m_profileName));
					using (s)
					using (FileStream fsDest = new FileStream(profileFile, FileMode.Create, FileAccess.Write, FileShare.Read))
					{
						int numBytesRead;
						byte[] bytes = new byte[1024];
						// Copies in 1 KB chunks until a read returns nothing or less than a full
						// buffer.
						do
						{
							numBytesRead = s.Read(bytes, 0, bytes.Length);
							if (numBytesRead == 0)
								break;
							fsDest.Write(bytes, 0, numBytesRead);
						} while (!(numBytesRead < bytes.Length));
						fsDest.Flush();
					}
				}
			}
			else
			{
				if (!File.Exists(m_profileFileName)) throw new FileNotFoundException(string.Format("Profile file {0} not found!", m_profileFileName), m_profileFileName);
			}

			SoftekBarcodeNet.BarcodeReader reader = new SoftekBarcodeNet.BarcodeReader(dllDirectory);
			reader.LoadXMLSettings(profileFile);
			// Set after loading, so these two options are on whatever the profile says.
			reader.ReadQRCode = true;
			reader.MultipleRead = true;
			reader.LicenseKey = "<SOFTEK_LICENSE_KEY>";
			m_reader = reader;
		}

		/// <summary>
		/// Appears in the reader's log lines, as in Softek [Default].
		/// </summary>
		public override string ToString()
		{
			return "Softek [" + m_profileName + "]";
		}
	}
}
