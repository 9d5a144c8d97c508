/*
 * Runs barcode recognition over a batch of image or PDF files, or over the files of a postbox, and
 * gathers the hits into a BarcodeResultCollection that later calls split, merge or export.
 * readBarcodes is the shared core. It builds engines from the profile settings, tries them on each
 * file, filters the barcodes by the configured regular expressions and type, and may ask the user
 * through an input dialog. Both public read methods keep their result in m_results. ClipFilesLast
 * and ExportFiles need that result, so one of the read methods must run first. ClipFilesEx merges
 * each barcoded page with the unbarcoded pages that follow it into one document.
 */
using log4net;

using Microsoft.Win32;

using SoftekBarcodeNet;

using Belveza.Imaging.BarcodecodeLib.Engines;
using Belveza.Imaging.BarcodeLegacy;
using Belveza.Imaging.DX;
using Belveza.Runtime.Wrappers.ELO;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Belveza.Imaging.Barcode
{
	public class BarcodeReader : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// A flag set read by the read methods. QueryBarcode asks for a number when nothing is
		/// accepted. ValidateBarcode lets the user confirm the first hit. WriteToKeywording writes
		/// the first barcode back to the postbox line.
		/// </summary>
		private AppendPagesMode m_appendPagesMode;

		// recognition engine type, defaults to Softek.
		private BarcodeEngineType m_barcodeEngine = BarcodeEngineType.Softek;

		// barcode regular expressions
		private string m_barcodeRegEx = string.Empty;

		// barcode type
		private string m_barcodeType = string.Empty;

		/// <summary>
		/// findBestEloProgID fills this in the constructor. It stays empty if neither candidate is
		/// registered.
		/// </summary>
		private string m_eloProgID = string.Empty;

		// barcode license server URL
		private string m_licenseServerURL = string.Empty;

		/// <summary>
		/// Holds one profile name or several joined by '|'. An empty value falls back to Default in
		/// readBarcodes.
		/// </summary>
		private string m_profileName = "Default";

		/// <summary>
		/// When this is empty, the engine locates the profile by ProfileName instead of by file.
		/// </summary>
		private string m_profileFileName = String.Empty;

		/// <summary>
		/// A composite format applied to the number typed in the QueryBarcode dialog; {0} keeps the
		/// input unchanged.
		/// </summary>
		private string m_queryBarcodeTemplate = "{0}";

		/// <summary>
		/// The last result set. ReadBarcodes and ReadFromELOPostbox store it, and ClipFilesLast and
		/// ExportFiles read it.
		/// </summary>
		private BarcodeResultCollection m_results;

		// flag defining whether to keep non pattern matching barcodes too.
		private bool m_keepOtherBarcodes = false;

		private BarcodeReadProgressHandler m_progressHandler = null;

		/// <summary>
		/// The default options for ClipFilesEx when a call passes none.
		/// </summary>
		private BarcodeSplitOptions m_splitOptions = null;

		/// <summary>
		/// Split options, when given, also choose the recognition engine and override the Softek
		/// default.
		/// </summary>
		public BarcodeReader(BarcodeSplitOptions splitOptions = null)
		{
			m_splitOptions = splitOptions;
			if (splitOptions != null)
				m_barcodeEngine = splitOptions.EngineType;

			findBestEloProgID();
		}

		/// <summary>
		/// Returns true at the first pattern that matches anywhere in the text. A null or empty
		/// array matches nothing.
		/// </summary>
		private bool isRegExMatch(Regex[] rexArray, string txt)
		{
			bool res = false;
			if (rexArray != null)
			{
				foreach (Regex rex in rexArray)
				{
					res = rex.IsMatch(txt);
					if (res)
						break;
				}
			}
			return res;
		}

		public void ClipFiles(BarcodeResultCollection coll)
		{
			this.ClipFilesEx(coll, null);
		}

		/// <summary>
		/// Both branches read options.DocMinPageCount, so either the argument or the constructor's
		/// split options must be non-null.
		/// </summary>
		public void ClipFilesEx(BarcodeResultCollection coll, BarcodeSplitOptions options = null)
		{
			if (options == null) options = m_splitOptions;

			bool categorySplit = false;
			BarcodeResult lastBarcodeResult = null;
			List<string> docAppendFiles = new List<string>();
			List<BarcodeResult> remBcRes = new List<BarcodeResult>();
			int docCount = 0;

			// With a minimum page count, the results are walked in windows of that size. An
			// exception is thrown for a file with more than one barcode or for a window cut short
			// by the end of the list. After each window, that many more entries are skipped.
			if (options.DocMinPageCount > 0)
			{
				List<Barcode> bc = new List<Barcode>();
				int i = 0;
				while (i < coll.Count)
				{
					int fillCount = 0;
					while ((fillCount < Math.Max(1, options.DocMinPageCount)) && i < coll.Count)
					{
						var br = coll[i];
						int pc = DevExpressTools.GetPageCount(br.FileName);
						if (br.Barcodes.Count == 1)
						{
							bc.Add(br.Barcodes[0]);
						}
						else if (br.Barcodes.Count > 0)
						{
							throw new Exception("Multiple barcodes found at file #" + i.ToString() + " " + br.FileName);
						}

						i++;
						fillCount++;
					}

					if (fillCount < Math.Max(1, options.DocMinPageCount))
						throw new Exception("DocMinPage Count error");

					// Throws when the entries left after this window number no more than the
					// minimum page count.
					if (i + (Math.Max(1, options.DocMinPageCount)) >= coll.Count)
						throw new Exception("Cannot build document at index " + i.ToString() + " due to min page count " + options.DocMinPageCount.ToString());

					for (int j = 0; j < Math.Max(1, options.DocMinPageCount); j++)
					{
						i++;
					}
				}
			}
			else
			{
				// remove empty docs
				for (int i = 0; i < coll.Count; i++)
				{
					// Each barcoded result opens a new document, and the unbarcoded results after
					// it are gathered into it; results before the first barcode are left as they
					// are. Example: A(barcode), B, C, D(barcode) merges A, B and C into A-0000
					// with A's extension, leaves D alone, and later drops B and C from the
					// collection.
					var barcodeResult = coll[i];
					if (barcodeResult.Barcodes.Count > 0)
					{
						categorySplit = true;
						// A document is merged only when it gathered at least one extra page. A
						// lone barcoded file keeps its name and uses no clip number.
						if (docAppendFiles.Count > 1)
						{
							ImageTools.ClipPages(docAppendFiles.ToArray(), this.getClipFileName(docAppendFiles[0], docCount++));
							// The merged output, numbered beside the first page, replaces its file
							// name in the barcoded result.
							lastBarcodeResult.FileName = ImageTools.LastOutputFileName;
						}

						lastBarcodeResult = barcodeResult;
						docAppendFiles.Clear();
						docAppendFiles.Add(barcodeResult.FileName);
					}
					else if (categorySplit)
					{
						// add all others
						docAppendFiles.Add(barcodeResult.FileName);
						remBcRes.Add(barcodeResult);
					}
				}

				if (docAppendFiles.Count > 1)
				{
					// Closes the last document, which no later barcode triggered.
					ImageTools.ClipPages(docAppendFiles.ToArray(), this.getClipFileName(docAppendFiles[0], docCount++));
					lastBarcodeResult.FileName = ImageTools.LastOutputFileName;
				}

				// leftover
				for (int i = 0; i < remBcRes.Count; i++)
					coll.Remove(remBcRes[i]);
			}
		}

		/// <summary>
		/// Needs a prior ReadBarcodes or ReadFromELOPostbox call and throws otherwise.
		/// </summary>
		public void ClipFilesLast()
		{
			if (m_results == null)
			{
				throw new Exception("No barcode recognition results available");
			}

			this.ClipFiles(m_results);
		}

		/// <summary>
		/// Writes each result that has at least one barcode to dirName as the image plus an XML of
		/// the result. Results without barcodes are skipped, and the return value counts only the
		/// written ones.
		/// </summary>
		public int ExportFiles(string dirName, bool moveFiles, bool appendBarcodeNumber)
		{
			int retCount = 0;
			if (m_results == null)
			{
				throw new Exception("No barcode recognition results available");
			}

			for (int i = 0; i < m_results.Count; i++)
			{
				var br = m_results[i];
				if (br.Barcodes.Count == 0)
					continue;

				string sourceFileName = br.FileName;
				string barcodeNumber = br.Barcodes[0].Text;
				string fileName = Path.GetFileNameWithoutExtension(br.FileName);
				string fileExtension = Path.GetExtension(br.FileName);

				// Underscores are removed from the original name, so the first underscore
				// separates the barcode number. Barcode 4711 and scan_01.tif give 4711_scan01.tif
				// and 4711_scan01.xml.
				if (appendBarcodeNumber)
				{
					fileName = fileName.Replace("_", "");
					fileName = barcodeNumber + "_" + fileName;
				}

				string outputName = Path.Combine(dirName, fileName + fileExtension);
				string outputXmlName = Path.Combine(dirName, fileName + ".xml");

				// Rejects names where the barcode text leads outside dirName, such as a text
				// beginning with ..\ segments.
				if (!isInsideDirectory(dirName, outputName) || !isInsideDirectory(dirName, outputXmlName))
					throw new Exception("Output file name for barcode " + barcodeNumber + " is outside of export directory " + dirName);

				// Clearing the attributes first lets an existing read-only file be deleted.
				if (File.Exists(outputName))
				{
					File.SetAttributes(outputName, FileAttributes.Normal);
					File.Delete(outputName);
				}

				if (moveFiles)
				{
					File.Move(br.FileName, outputName);
					br.FileName = outputName;
				}
				else
				{
					// In copy mode, FileName points at the export only while the XML is written,
					// so the XML records the exported path; it is restored afterwards. In move
					// mode the new path stays.
					br.FileName = outputName;
					File.Copy(sourceFileName, outputName, true);
				}

				br.SaveToXmlFile(outputXmlName);
				if (!moveFiles) br.FileName = sourceFileName;
				retCount++;
			}

			return retCount;
		}

		/// <summary>
		/// Merges profile names from embedded resources under a Profiles folder and from a Profiles
		/// directory beside the assembly. The result has no duplicates and is sorted.
		/// </summary>
		public string[] GetProfileNames()
		{
			List<string> files = new List<string>();

			string[] res = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			foreach (string r in res)
			{
				// A resource named Belveza.Imaging.Barcode.Xml.Profiles.Default.xml becomes
				// Belveza\Imaging\Barcode\Xml\Profiles\Default. Its parent folder is Profiles and
				// its last part, Default, is the profile name. A name that contains a dot ends up
				// one folder deeper and is not listed.
				string baseName = r.Replace(".xml", "");
				baseName = baseName.Replace(".", "\\");
				string dirName = Path.GetFileName(Path.GetDirectoryName(baseName));
				if (dirName.CompareTo("Profiles") == 0)
				{
					string fileName = Path.GetFileNameWithoutExtension(baseName);
					if (!files.Contains(fileName))
						files.Add(fileName);
				}
			}

			string profileDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Profiles");
			if (Directory.Exists(profileDir))
			{
				string[] prs = Directory.GetFiles(profileDir, "*.xml");
				foreach (var s in prs)
				{
					string baseName = Path.GetFileNameWithoutExtension(s);
					if (!files.Contains(baseName)) files.Add(baseName);
				}
			}
			files.Sort();
			return files.ToArray();
		}

		/// <summary>
		/// The separator appended to the base keeps a sibling like out2 from passing as inside out.
		/// An empty dirName means the current directory, and the comparison is ordinal and ignores
		/// case.
		/// </summary>
		private static bool isInsideDirectory(string dirName, string path)
		{
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dirName) ? "." : dirName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Takes the first of the two ProgIDs that exists as a key under CLSID in HKLM, so the
		/// array order decides which one wins.
		/// </summary>
		private void findBestEloProgID()
		{
			string[] names = new string[] { "ELO.professional", "ELO.office" };
			for (int p = 0; p < names.Length; p++)
			{
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"CLSID\"+names[p], false);
				if (rk != null)
				{
					rk.Close();
					m_eloProgID = names[p];
					break;
				}
			}
		}

		/// <summary>
		/// in\scan.tif with docIndex 3 gives in\scan-0003.tif in the same folder.
		/// </summary>
		private string getClipFileName(string input, int docIndex)
		{
			string ext = Path.GetExtension(input);
			string res = Path.GetFileNameWithoutExtension(input) + "-" + docIndex.ToString("0000") + ext;
			return Path.Combine(Path.GetDirectoryName(input), res);
		}

		/// <summary>
		/// Returns one result per input file, in input order. listPostBoxIds and eloServer are used
		/// only to select the postbox line before a query dialog, so listPostBoxIds must line up
		/// with fileNames.
		/// </summary>
		private BarcodeResult[] readBarcodes(string[] fileNames, List<int> listPostBoxIds = null, ELOAutomationObject eloServer = null, float? renderDPI = null)
		{
			// Splits the profile string on '|'. An empty ProfileName yields the single Default
			// profile.
			string[] profileNames = (!string.IsNullOrEmpty(m_profileName)) ? this.m_profileName.Split(new char[] { '|' }) : new string[] { "Default" };
			BarcodeEngine[] engines = null;

			Type engineType = null;
			if (m_barcodeEngine == BarcodeEngineType.Softek)
				engineType = typeof(SoftekBarcodeEngine);
			else if (m_barcodeEngine == BarcodeEngineType.ZXing)
				throw new ArgumentException("ZXing engine is not supported yet");
			else
				throw new ArgumentException("Invalid barcode engine " + m_barcodeEngine);

			// A non-empty ProfileName builds one engine from the whole string, including any '|'.
			// The per-profile loop runs only when the name is empty.
			if (!string.IsNullOrEmpty(m_profileName))
			{
				// The argument list must match the engine's (profile name, profile file, render
				// DPI) constructor, or CreateInstance throws.
				engines = new BarcodeEngine[] { (BarcodeEngine)Activator.CreateInstance(engineType, new object[] { m_profileName, m_profileFileName , renderDPI }) };
			}
			else
			{
				engines = new BarcodeEngine[profileNames.Length];
				for (int p = 0; p < profileNames.Length; p++)
				{
					engines[p] = (BarcodeEngine)Activator.CreateInstance(engineType, new object[] { profileNames[p], m_profileFileName, renderDPI });
				}
			}

			var barcodeResults = new BarcodeResult[fileNames.Length];
			Regex[] regExs = null;
			// Patterns come one per line; each line is trimmed and blank ones are skipped. If
			// every line is blank, the array is empty, nothing matches, and every barcode goes to
			// OtherBarcodes.
			if (!string.IsNullOrEmpty(m_barcodeRegEx))
			{
				var rexs = BarcodeRegEx.Split(new char[] { '\n' });
				List<Regex> regExA = new List<Regex>();
				for (int i = 0; i < rexs.Length; i++)
				{
					rexs[i] = rexs[i].Trim();
					if (string.IsNullOrEmpty(rexs[i]))
						continue;
					regExA.Add(new Regex(rexs[i]));
				}
				regExs = regExA.ToArray();
			}

			for (int i = 0; i < fileNames.Length; i++)
			{
				// The handler gets the file index before each file and the index plus one after
				// it, out of the file count.
				if (m_progressHandler != null)
				{
					m_progressHandler.Invoke(this, i, fileNames.Length);
				}

				BarcodeEngine eng = null;

				int barcodeCount = 0;
				// Engines are tried in order until one finds something. eng stays on the last one
				// tried, and the loops below read its results.
				foreach (var e in engines)
				{
					eng = e;
					if (log.IsInfoEnabled) log.InfoFormat("Processing input file {0} with engine {1} ...", fileNames[i], e.ToString());
					barcodeCount = eng.ReadFromFile(fileNames[i]);
					if (barcodeCount > 0)
						break;
				}

				var barcodeResult = new BarcodeResult();
				barcodeResult.FileName = fileNames[i];

				// Engine indices are one-based. With patterns set, this first pass counts only
				// barcodes that pass both a pattern and the type filter. Pattern misses go to
				// OtherBarcodes, while type misses are dropped.
				int totalCount = barcodeCount;
				if (regExs != null)
				{
					barcodeCount = 0;
					for (int j = 1; j <= totalCount; j++)
					{
						Barcode barcodeObj = eng.GetBarcode(j);
						string barcodeValue = eng.GetBarcodeString(j).Trim();

						if (regExs != null && !isRegExMatch(regExs, barcodeValue))
						{
							barcodeResult.OtherBarcodes.Add(barcodeObj);
							continue;
						}

						// A case-insensitive substring test: BarcodeType code128|qrcode accepts
						// the types CODE128 and QRCODE.
						if (!string.IsNullOrEmpty(m_barcodeType))
							if (!m_barcodeType.ToLower().Contains(barcodeObj.Type.ToLower()))
								continue;
						barcodeCount++;
					}
				}

				// Zero means no barcode was accepted, so the query dialog can appear even when the
				// engine found barcodes that the filters rejected.
				if (barcodeCount == 0)
				{
					if ((m_appendPagesMode & AppendPagesMode.QueryBarcode) == AppendPagesMode.QueryBarcode)
					{
						// Selects this file's postbox line before asking. The index i works
						// because listPostBoxIds lines up with fileNames.
						if (eloServer != null && listPostBoxIds != null)
						{
							eloServer.UnselectAllPostBoxLines();
							eloServer.UpdatePostboxEx(4, listPostBoxIds[i]);
						}

						using (FormInputBox dlg = new FormInputBox())
						{
							// Cancel leaves the result without barcodes. With template DOC-{0},
							// input 12 gives DOC-12.
							if (dlg.ShowDialog() == DialogResult.OK)
							{
								var b = new Barcode
								{
									Text = string.Format(m_queryBarcodeTemplate, dlg.BarcodeNumber),
									Type = "MANUAL-INPUT",
									Direction = BarcodeReadDirection.Horizontal,
									PageIndex = 0,
									Rectangle = Rectangle.Empty
								};
								barcodeResult.Barcodes.Add(b);
							}
						}
					}
				}
				else
				{
					// This second pass applies the same filters again and keeps the accepted
					// barcodes.
					for (int j = 1; j <= totalCount; j++)
					{
						bool cont = false;
						string barcodeValue = eng.GetBarcodeString(j).Trim();
						var barcodeObj = eng.GetBarcode(j);

						if (regExs != null && !isRegExMatch(regExs, barcodeValue))
						{
							continue;
						}

						if (!string.IsNullOrEmpty(m_barcodeType))
							if (!m_barcodeType.ToLower().Contains(barcodeObj.Type.ToLower()))
								continue;

						if (log.IsInfoEnabled) log.InfoFormat("Found barcode {0}", barcodeValue);

						// Only the engine's first barcode is offered for validation, and only if
						// it passed the filters. An edited number is marked MANUAL-CORRECTED.
						// Cancel breaks the loop before anything is added, so this file gets no
						// barcodes.
						if (j == 1 && (m_appendPagesMode & AppendPagesMode.ValidateBarcode) == AppendPagesMode.ValidateBarcode)
						{
							using (FormInputBox dlg = new FormInputBox() { BarcodeNumber = barcodeObj.Text })
							{
								if (dlg.ShowDialog() == DialogResult.OK)
								{
									if (dlg.BarcodeNumber != barcodeObj.Text)
									{
										barcodeObj.Text = dlg.BarcodeNumber;
										barcodeObj.Type = "MANUAL-CORRECTED";
									}
								}
								else
								{
									cont = true;
								}
							}
							if (cont)
							{
								break;
							}
						}
						barcodeResult.Barcodes.Add(barcodeObj);
					}
				}

				barcodeResults[i] = barcodeResult;

				if (m_progressHandler != null)
				{
					m_progressHandler.Invoke(this, i + 1, fileNames.Length);
				}
			}

			return barcodeResults;
		}

		/// <summary>
		/// Joins the names with newlines for the string overload, which then uses the default
		/// render DPI.
		/// </summary>
		public BarcodeResultCollection ReadBarcodes(string[] fileNames)
		{
			return ReadBarcodes(string.Join("\n", fileNames));
		}

		/// <summary>
		/// Takes newline-separated names and removes carriage returns, so CRLF text works.
		/// </summary>
		public BarcodeResultCollection ReadBarcodes(string fileNames, float? renderDPI = null)
		{
			string[] fa = fileNames.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < fa.Length; i++)
			{
				fa[i] = fa[i].Replace("\r", "").Trim();
			}

			var brs = readBarcodes(fa, null, null, renderDPI);
			var coll = new BarcodeResultCollection();
			coll.AddRange(brs);
			// Kept for ClipFilesLast and ExportFiles.
			this.m_results = coll;
			Application.DoEvents();
			return coll;
		}

		/// <summary>
		/// Walks the postbox line by line from 0 and collects image and PDF files with their line
		/// numbers. When the end of the box is reached, it reads them all in one call.
		/// </summary>
		public BarcodeResultCollection ReadFromELOPostbox()
		{
			int boxLine = 0;
			// Uses the ProgID found by findBestEloProgID unless ELOProgID was set since.
			var eso = new ELOAutomationObject(m_eloProgID);

			var fileNames = new List<string>();
			var postBoxLineIds = new List<int>();
			while (true)
			{
				var res = eso.PrepareObjectEx(-1, boxLine, 0);
				if (res == -6)
				{
					// end of box
					var brs = readBarcodes(fileNames.ToArray(), postBoxLineIds, eso);
					var coll = new BarcodeResultCollection();
					coll.AddRange(brs);
					for (int i = 0; i < coll.Count; i++)
					{
						// Line ids line up with results because readBarcodes returns one result
						// per file, in input order.
						coll[i].PostboxLineId = postBoxLineIds[i];
						// Prepares each line again and sets ObjShort to the first barcode's text,
						// or --- when there is none, before calling AddPostboxFile.
						if ((m_appendPagesMode & AppendPagesMode.WriteToKeywording) == AppendPagesMode.WriteToKeywording)
						{
							eso.PrepareObjectEx(-1, coll[i].PostboxLineId, 0);
							if (coll[i].Barcodes.Count == 0)
								eso.ObjShort = "---";
							else
								eso.ObjShort = coll[i].Barcodes[0].Text;
							eso.AddPostboxFile(string.Empty);
						}
					}
					this.m_results = coll;
					return coll;
				}

				string currentFile = eso.ActivePostFile;
				// Only these extensions are read. Any other line is skipped, but boxLine still
				// advances so the stored line numbers stay true.
				switch (Path.GetExtension(currentFile).ToLower())
				{
					case ".tif":
					case ".tiff":
					case ".jpg":
					case ".jpeg":
					case ".bmp":
					case ".png":
					case ".gif":
					case ".pdf":
						break;

					default:
						boxLine++;
						continue;
				}

				fileNames.Add(currentFile);
				postBoxLineIds.Add(boxLine);

				boxLine++;
			}
		}

		public AppendPagesMode AppendPagesMode
		{
			get
			{
				return m_appendPagesMode;
			}
			set
			{
				this.m_appendPagesMode = value;
			}
		}

		public BarcodeEngineType BarcodeEngineType
		{
			get
			{
				return this.m_barcodeEngine;
			}
			set
			{
				this.m_barcodeEngine = value;
			}
		}

		/// <summary>
		/// Newline-separated regular expressions; a barcode is accepted when any one of them
		/// matches.
		/// </summary>
		public string BarcodeRegEx
		{
			get
			{
				return m_barcodeRegEx;
			}
			set
			{
				this.m_barcodeRegEx = value;
			}
		}

		public string BarcodeType
		{
			get
			{
				return this.m_barcodeType;
			}
			set
			{
				this.m_barcodeType = value;
			}
		}

		public string ELOProgID
		{
			get
			{
				return this.m_eloProgID;
			}
			set
			{
				this.m_eloProgID = value;
			}
		}

		public bool KeepOtherBarcodes
		{
			get
			{
				return this.m_keepOtherBarcodes;
			}
			set
			{
				this.m_keepOtherBarcodes = value;
			}
		}

		public string LicenseServerURL
		{
			get
			{
				return m_licenseServerURL;
			}
			set
			{
				m_licenseServerURL = value;
			}
		}

		public BarcodeReadProgressHandler ProgressHandler
		{
			get
			{
				return m_progressHandler;
			}
			set
			{
				m_progressHandler = value;
			}
		}

		/// <summary>
		/// One name or several joined by '|'.
		/// </summary>
		public string ProfileName
		{
			get
			{
				return m_profileName;
			}
			set
			{
				this.m_profileName = value;
			}
		}

		public string ProfileFileName
		{
			get
			{
				return m_profileFileName;
			}
			set
			{
				this.m_profileFileName = value;
			}
		}

		/// <summary>
		/// Must be a valid composite format, because string.Format throws FormatException on a
		/// placeholder like {1} when only one argument is given.
		/// </summary>
		public string QueryBarcodeTemplate
		{
			get
			{
				return m_queryBarcodeTemplate;
			}
			set
			{
				m_queryBarcodeTemplate = value;
			}
		}

		public void Dispose()
		{
		}
	}
}
