/*
 * Holds the settings for clipping input pages into one output file. Inputs are given either as
 * file names or as raw byte arrays, alongside the output name, a delete-after flag, JPEG quality,
 * a replace tolerance and the German texts for a substitute error page. InvalidFileNames and
 * Result are also exposed for per-file and overall outcomes. Apart from InvalidFileNames, every
 * value is a plain read/write field with a default.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Belveza.Imaging;

namespace Belveza.Imaging.Barcode
{
	public class ClipPagesOptions
	{
		private bool m_backSideMerge = false;
		/// <summary>
		/// JPEG quality defaults to 80, within the usual 0–100 scale; the setter does not clamp it.
		/// </summary>
		private int m_clipJpegQuality = 80;
		private bool m_deleteFiles = false;
		private string m_errPageCaption = "Fehlerhafte Bildseite";
		private string m_errPageText = "Die ursprüngliche Bildseite konnte nicht in das TIF Image eingebettet werden, da diese defekt war.\nStatt dessen wurde diese Fehlerseite hinzugefügt.";
		private string m_errPageLocationText = "Ursprünglicher Speicherort:";
		private string m_errPageSizeText = "Dateigröße:";
		/// <summary>
		/// InputFileNames starts as an empty array rather than null, so a default instance can be
		/// enumerated, though the setter and the constructor accept null.
		/// </summary>
		private string[] m_inputFileNames = new string[0];
		/// <summary>
		/// Unlike InputFileNames, InputFileData starts as null, so a reader must check it before
		/// enumerating.
		/// </summary>
		private IEnumerable<byte[]> m_inputFileData = null;
		private int m_fileReplaceTolerance = 8000;
		/// <summary>
		/// Invalid input raises an error unless this is changed.
		/// </summary>
		private InvalidFileHandling m_invalidFileHandling = InvalidFileHandling.ThrowError;
		/// <summary>
		/// The collection is created once and has no setter, so callers add to or clear this same
		/// instance but can never replace it.
		/// </summary>
		private StringCollection m_invalidFileNames = new StringCollection();
		private string m_outputFileName = String.Empty;
		private ImageOperationResult m_result = ImageOperationResult.NoError;
		private bool m_usePDFAFormat = false;

		public ClipPagesOptions()
		{
		}

		/// <summary>
		/// The array reference is stored as given, so later changes to the caller's array show
		/// through InputFileNames; settings not passed here keep their field defaults.
		/// </summary>
		public ClipPagesOptions(string[] files,
														string outputfilename,
														bool deletefiles)
		{
			m_inputFileNames = files;
			m_outputFileName = outputfilename;
			m_deleteFiles = deletefiles;
		}

		public bool BackSideMerge
		{
			get { return m_backSideMerge; }
			set { m_backSideMerge = value; }
		}

		public int ClipJpegQuality
		{
			get { return m_clipJpegQuality; }
			set { m_clipJpegQuality = value; }
		}

		public bool DeleteFiles
		{
			get { return m_deleteFiles; }
			set { m_deleteFiles = value; }
		}

		public string ErrPageCaption
		{
			get { return m_errPageCaption; }
			set { m_errPageCaption = value; }
		}

		public string ErrPageLocationText
		{
			get { return m_errPageLocationText; }
			set { m_errPageLocationText = value; }
		}

		public string ErrPageSizeText
		{
			get { return m_errPageSizeText; }
			set { m_errPageSizeText = value; }
		}

		public string ErrPageText
		{
			get { return m_errPageText; }
			set { m_errPageText = value; }
		}

		public string[] InputFileNames
		{
			get { return m_inputFileNames; }
			set { m_inputFileNames = value; }
		}

		public IEnumerable<byte[]> InputFileData
		{
			get { return m_inputFileData; }
			set { m_inputFileData = value; }
		}

		public int FileReplaceTolerance
		{
			get { return m_fileReplaceTolerance; }
			set { m_fileReplaceTolerance = value; }
		}

		public InvalidFileHandling InvalidFileHandling
		{
			get { return m_invalidFileHandling; }
			set { m_invalidFileHandling = value; }
		}

		public StringCollection InvalidFileNames
		{
			get { return m_invalidFileNames; }
		}

		public string OutputFileName
		{
			get { return m_outputFileName; }
			set { m_outputFileName = value; }
		}

		public ImageOperationResult Result
		{
			get { return m_result; }
			set { m_result = value; }
		}

		public bool UsePDFAFormat
		{
			get { return m_usePDFAFormat; }
			set { m_usePDFAFormat = value; }
		}
	}
}
