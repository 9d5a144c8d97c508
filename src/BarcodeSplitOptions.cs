/*
 * Collects the settings for a barcode run: barcode, page-count, blank-page, directory, meta-file
 * and output options. FromArgs fills them from command-line arguments, then fills remaining gaps
 * from DDI environment variables. Each setting is a property over a private field with a default,
 * tagged with command-line help text and an XML element name. The whole object round-trips through
 * JSON for Clone and ToFile. GetInputFiles turns InputFile or InputPath into the list of files to
 * process, and CompletePath resolves relative directory settings against InputPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Belveza.CommandLineParser;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Belveza.Imaging.Barcode
{
    [ProgId("Belveza.Imaging.Barcode.BarcodeSplitOptions")]
    [Guid("338CE4BC-DD08-451C-AAB8-B37CE432BAE8")]
    [ComVisible(true)]
    public class BarcodeSplitOptions:ICmdLineOptions
    {
        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed instance,
        /// which is not necessarily the one FromArgs returned.
        /// </summary>
        private static BarcodeSplitOptions m_singleton;

        private bool m_splitSameBarcodes = false;
        private bool m_addPrefix = false;
        private bool m_archiveFiles = false;
        private string m_barcodeDelimiter = null;
        private string m_barcodeFieldDelimiter = null;
        private string m_barcodeRegEx = null;
        private string m_barcodeType = null;
        private string m_blankPagesBackupDir = null;
        private double m_blankPagesConfidence = GlobalConstants.BLANK_PAGES_CONFIDENCE;
        private int m_docMinPageCount = 0;
        /// <summary>
        /// Null means no maximum has been given; the DocMinPageCount setter relies on this to copy
        /// the minimum into it.
        /// </summary>
        private int? m_docMaxPageCount = null;
        private bool m_deleteFiles = false;
        private string m_deleteAddExtension = null;
        private bool m_removeBlankPages = false;
        private string m_docType = null;
        private string m_metaFileFormat = null;
        private int m_metaKeyIndex = 0;
        private string m_metaKeyName = null;
        private string m_metaOtherKeys = null;
        private bool m_multipage = false;
        private string m_outputPath = null;
        private OutputFormat m_outputFormat = OutputFormat.Auto;
        /// <summary>
        /// Starts as an empty list so GetInputFiles can read Count without a null test.
        /// </summary>
        private List<string> m_inputFiles = new List<string>();
        private string m_profileName = null;
        private string m_inputPath = null;
        /// <summary>
        /// Shared by OriginalArguments and the explicit ICmdLineOptions.OriginalArgs, so both read
        /// and write the same array.
        /// </summary>
        private string[] m_originalArgs = null;
        private bool m_groups = false;
        private bool m_silent = false;
        private String m_ticket = null;
        private bool m_writeMetaFiles = false;
        /// <summary>
        /// Seconds, per the help text on the Wait property.
        /// </summary>
        private int m_wait = 60;
        /// <summary>
        /// These three folder defaults are relative names. Passed through CompletePath, they
        /// resolve under InputPath, or under the current directory when InputPath is empty.
        /// </summary>
        private string m_damagedFilesBackupDir = "Damaged";
        private string m_archiveDir = "Archive";
        private string m_noBarcodeDir = "NoBarcode";
        private string m_logFileName = null;
        private bool m_enableDisplayName = false;
        private string m_groupRegex = null;
        private bool m_joinSameBarcodes = false;
        private bool m_statusOnly = false;
        private int m_jpegQuality = 93;
        private bool m_autoRotate = false;
        private bool m_useTickCount = false;
        private bool m_ignoreArchiveFlag = false;
        private string m_lowMetaFields = null;

        private float? m_renderDPI = GlobalConstants.RASTER_DEFAULT_DPI;


        #region CTOR
        /// <summary>
        /// Every construction overwrites the static singleton, including instances created by
        /// FromArgs, FromJson and Clone.
        /// </summary>
        public BarcodeSplitOptions()
        {
            m_singleton = this;
        }
        #endregion


        #region Options



        

        [CmdLineInfo("archive directory for processed barcode documents")]
        [XmlElement("archivedir")]
        public string ArchiveDir
        {
            get { return m_archiveDir; }
            set { m_archiveDir = value; }
        }

        [CmdLineInfo("archive file elements")]
        [XmlElement("archivefiles")]
        public bool ArchiveFiles
        {
            get { return m_archiveFiles; }
            set { m_archiveFiles = value; }
        }


        [CmdLineInfo("auto rotate files")]
        [XmlElement("autorotate")]
        public bool AutoRotate
        {
            get { return m_autoRotate; }
            set { m_autoRotate = value; }
        }

        [CmdLineInfo("delimiter to split the barcode in meta data fields")]
        [XmlElement("barcodedelimiter")]
        public string BarcodeDelimiter
        {
            get { return m_barcodeDelimiter; }
            set { m_barcodeDelimiter = value; }
        }

        [CmdLineInfo("delimiter to split the fields of a barcode split")]
        [XmlElement("barcodefielddelimiter")]
        public string BarcodeFieldDelimiter
        {
            get { return m_barcodeFieldDelimiter; }
            set { m_barcodeFieldDelimiter = value; }
        }

        [CmdLineInfo("regular expression for valid barcode")]
        [XmlElement("barcoderegex")]
        public string BarcodeRegEx
        {
            get { return m_barcodeRegEx; }
            set { m_barcodeRegEx = value; }
        }

        [CmdLineInfo("type(s) of the barcode to recognize")]
        [XmlElement("barcodetype")]
        public string BarcodeType
        {
            get { return m_barcodeType; }
            set { m_barcodeType = value; }
        }



        [CmdLineInfo("extension to be deleted in coherence (e.g. ESW, ES8 for ELO postbox)")]
        [XmlElement("deleteaddextension")]
        public string DeleteAddExtension
        {
            get { return m_deleteAddExtension; }
            set { m_deleteAddExtension = value; }
        }

        [CmdLineInfo("delete the input files")]
        [XmlElement("deletefiles")]
        public bool DeleteFiles
        {
            get { return m_deleteFiles; }
            set { m_deleteFiles = value; }
        }

        [CmdLineInfo("full or relative path to the pages backup dir")]
        [XmlElement("blankpagesbackupdir")]
        public string BlankPagesBackupDir
        {
            get { return m_blankPagesBackupDir; }
            set { m_blankPagesBackupDir = value; }
        }

        [CmdLineInfo("confidence value for blank pages")]
        [XmlElement("blankpagesconfidence")]
        public double BlankPagesConfidence
        {
            get { return m_blankPagesConfidence; }
            set { m_blankPagesConfidence = value; }
        }

        [CmdLineInfo("backup dir for damaged files")]
        [XmlElement("damagedfilesbackupdir")]
        public string DamagedFilesBackupDir
        {
            get { return m_damagedFilesBackupDir; }
            set { m_damagedFilesBackupDir = value; }
        }

        

        [CmdLineInfo("enable the display name for the barcode client UI")]
        [XmlElement("enabledisplayname")]
        public bool EnableDisplayName
        {
            get { return m_enableDisplayName; }
            set { m_enableDisplayName = value; }
        }

        [CmdLineInfo("engine type of the barcode engine")]
        [XmlElement("enginetype")]
        public BarcodeEngineType EngineType
        {
            get { return m_engineType; }
            set { m_engineType = value; }
        }

        [CmdLineInfo("ignore documents having an archive flag")]
        [XmlElement("ignorearchiveflag")]
        public bool IgnoreArchiveFlag
        {
            get { return m_ignoreArchiveFlag; }
            set { m_ignoreArchiveFlag = value; }
        }

        

        [CmdLineInfo("multipage mode (single file as unit)")]
        [XmlElement("multipage")]
        public bool Multipage
        {
            get { return m_multipage; }
            set { m_multipage = value; }
        }

        [CmdLineInfo("remove empty pages (use in combination with BlankPagesConfidence)")]
        [XmlElement("removeblankpages")]
        public bool RemoveBlankPages
        {
            get { return m_removeBlankPages; }
            set { m_removeBlankPages = value; }
        }

        [CmdLineInfo("Minimum page count for a document")]
        [XmlElement("docminpagecount")]
        public int DocMinPageCount
        {
            get { return m_docMinPageCount; }
            set {
                // Setting the minimum also fills an unset maximum. With DocMaxPageCount null,
                // setting DocMinPageCount to 3 makes the maximum 3; a later minimum of 5 leaves
                // the maximum at 3 because it now has a value. Assigning DocMaxPageCount
                // afterwards replaces the copied value, so the order in which these two are set
                // matters.
                m_docMinPageCount = value;
                if (!m_docMaxPageCount.HasValue)
                {
                    m_docMaxPageCount = value;
                }
            }
        }

        [CmdLineInfo("Maximum page count for document")]
        [XmlElement("docmaxpagecount")]
        public int? DocMaxPageCount
        {
            get { return m_docMaxPageCount; }
            set { m_docMaxPageCount = value; }
        }

        [CmdLineInfo("Document type for the meta file")]
        [XmlElement("doctype")]
        public string DocType
        {
            get { return m_docType; }
            set { m_docType = value; }
        }

        [CmdLineInfo("Exit script for the program (can be a PowerShell script)")]
        [XmlElement("exitscript")]
        public string ExitScript
        {
            get { return m_exitScript; }
            set { m_exitScript = value; }
        }



        /// <summary>
        /// When this list has entries, GetInputFiles returns them and does not scan InputPath.
        /// </summary>
        [CmdLineInfo("name/names of multiple input files")]
        [XmlElement("inputfile")]
        public List<string> InputFile
        {
            get { return m_inputFiles; }
            set { m_inputFiles = value; }
        }

        [CmdLineInfo("JPEG quality")]
        [XmlElement("jpegquality")]
        public int JpegQuality
        {
            get { return m_jpegQuality; }
            set { m_jpegQuality = value; }
        }

        [CmdLineInfo("input directory containing document scans")]
        [XmlElement("inputpath")]
        public string InputPath
        {
            get { return m_inputPath; }
            set { m_inputPath = value; }
        }

        [CmdLineInfo("build groups based on the first part of the filename (underscore split)")]
        [XmlElement("groups")]
        public bool Groups
        {
            get { return m_groups; }
            set { m_groups = value; }
        }

        [CmdLineInfo("location of the log file name")]
        [XmlElement("logfilename")]
        public string LogFileName
        {
            get { return m_logFileName; }
            set { m_logFileName = value; }
        }

        [CmdLineInfo("low priority meta files")]
        [XmlElement("lowmetafields")]
        public string LowMetaFields
        {
            get { return m_lowMetaFields; }
            set { m_lowMetaFields = value; }
        }

        [XmlElement("metafileformat")]
        public string MetaFileFormat
        {
            get { return m_metaFileFormat; }
            set { m_metaFileFormat = value; }
        }

        [XmlElement("metakeyname")]
        public string MetaKeyName
        {
            get { return m_metaKeyName; }
            set { m_metaKeyName = value; }
        }

        [CmdLineInfo("meta key index of the barcode key")]
        [XmlElement("metakeyindex")]
        public int MetaKeyIndex
        {
            get { return m_metaKeyIndex; }
            set { m_metaKeyIndex = value; }
        }

        [CmdLineInfo("other meta keys split by pilgrows")]
        [XmlElement("metaotherkeys")]
        public string MetaOtherKeys
        {
            get { return m_metaOtherKeys; }
            set { m_metaOtherKeys = value; }
        }

        [CmdLineInfo("directory for storing images without a barcode")]
        [XmlElement("nobarcodedir")]
        public string NoBarcodeDir
        {
            get { return m_noBarcodeDir; }
            set { m_noBarcodeDir = value; }
        }

        /// <summary>
        /// XmlIgnore keeps the raw arguments out of XmlSerializer output; this is the same field as
        /// ICmdLineOptions.OriginalArgs.
        /// </summary>
        [XmlIgnore]
        public string[] OriginalArguments
        {
            get { return m_originalArgs; }
            set
            {
                m_originalArgs = value;
            }
        }

        [CmdLineInfo("barcode detection profile")]
        [XmlElement("profilename")]
        public string ProfileName
        {
            get { return m_profileName; }
            set { m_profileName = value; }
        }

        [CmdLineInfo("output path for produced PDF/TIF documents")]
        [XmlElement("outputpath")]
        public string OutputPath
        {
            get { return m_outputPath; }
            set { m_outputPath = value; }
        }

        [CmdLineInfo("Specify output format")]
        [XmlElement("outputformat")]
        public OutputFormat OutputFormat
        {
            get { return m_outputFormat; }
            set { m_outputFormat = value; }
        }

        [CmdLineInfo("Render DPI")]
        [XmlElement("renderdpi")]
        public float? RenderDPI
        {
            get { return m_renderDPI; }
            set { m_renderDPI = value; }
        }



        /// <summary>
        /// Explicit interface implementation backed by m_originalArgs, the same storage as
        /// OriginalArguments.
        /// </summary>
        string[] ICmdLineOptions.OriginalArgs
        {
            get { return m_originalArgs; }
            set { m_originalArgs = value; }
        }

        [CmdLineInfo("start with no user interface")]
        [XmlElement("silent")]
        public bool Silent
        {
            get { return m_silent; }
            set { m_silent = value; }
        }

        [CmdLineInfo("show only status")]
        [XmlElement("statusonly")]
        public bool StatusOnly
        {
            get { return m_statusOnly; }
            set { m_statusOnly = value; }
        }

        [CmdLineInfo("split same barcode in separate documents")]
        [XmlElement("splitsamebarcodes")]
        public bool SplitSameBarcodes
        {
            get { return m_splitSameBarcodes; }
            set { m_splitSameBarcodes = value; }
        }



        [CmdLineInfo("regex for the group")]
        [XmlElement("groupregex")]
        public string GroupRegex
        {
            get { return m_groupRegex; }
            set { m_groupRegex = value; }
        }

        [CmdLineInfo("use tick count value instead of barcode for output file name")]
        [XmlElement("usetickcount")]
        public bool UseTickCount
        {
            get { return m_useTickCount; }
            set { m_useTickCount = value; }
        }

        [CmdLineInfo("write meta file information")]
        [XmlElement("writemetafiles")]
        public bool WriteMetaFiles
        {
            get { return m_writeMetaFiles; }
            set { m_writeMetaFiles = value; }
        }

        [CmdLineInfo("wait time in seconds before starting barcode recognition")]
        [XmlElement("wait")]
        public int Wait
        {
            get { return m_wait; }
            set { m_wait = value; }
        }


        #endregion

        #region Methods
        /// <summary>
        /// Arguments are read first, so they win over the environment: InputPath and LogFileName
        /// are taken from DDI variables only when still empty after ReadArgs.
        /// </summary>
        public static BarcodeSplitOptions FromArgs(string[] args)
        {
            BarcodeSplitOptions retVal = new BarcodeSplitOptions();
            retVal.ReadArgs(args);

            // check environment vars for DDI
            Dictionary<string, string> envDict = new Dictionary<string, string>();
            // Keys are the internal names tested in the loop below; values are the environment
            // variable names actually read.
            envDict["logDir"] = "DDI.LogDir";
            envDict["importDir"] = "DDI.ImportDir.Path";

            // Counts DDI variables that are non-empty, whether or not they changed a setting; any
            // nonzero count turns on the DDI defaults after the loop.
            int ddiEndpointCount = 0;
            // Holds the import dir only when it actually became InputPath.
            string ddiPath = null;

            foreach (var kvp in envDict)
            {
                string envValue = Environment.GetEnvironmentVariable(kvp.Value);
                string envName = kvp.Key;
                if (!string.IsNullOrEmpty(envValue))
                {
                    if (string.Compare(envName, "importDir", true) == 0)
                    {
                        if (string.IsNullOrEmpty(retVal.InputPath))
                        {
                            Console.WriteLine($"DDI: Setting input path to DDI import dir {envValue}");
                            ddiPath= envValue;
                            retVal.InputPath = envValue;
                        }
                        ddiEndpointCount++;
                    }
                    else if (string.Compare(envName, "logDir", true) == 0)
                    {
                        if (string.IsNullOrEmpty(retVal.LogFileName))
                        {
                            // obtain endpoint alias
                            string endpointAlias = Environment.GetEnvironmentVariable("DDI.ImportDir.Alias");
                            // Without DDI.ImportDir.Alias no log file name is built, but the log
                            // directory still counts toward DDI mode.
                            if (!string.IsNullOrEmpty(endpointAlias))
                            {
                                retVal.LogFileName = Path.Combine(envValue, $"BarcodeReader-{endpointAlias}.log");
                                Console.WriteLine($"DDI: Setting log file to {retVal.LogFileName}");
                            }
                        }
                        ddiEndpointCount++;
                    }
                }
            }
            // Example: with no arguments and only DDI.ImportDir.Path set to "in", InputPath
            // becomes "in" and Silent becomes true. Because OutputPath is empty, DeleteFiles and
            // IgnoreArchiveFlag also become true and OutputPath becomes "in". An OutputPath given
            // on the command line leaves DeleteFiles and IgnoreArchiveFlag as parsed.
            if (ddiEndpointCount > 0)
            {

                Console.WriteLine("DDI: setting silent option");
                retVal.Silent = true;
                if (string.IsNullOrEmpty(retVal.OutputPath))
                {
                    Console.WriteLine("DDI: setting output path to input path, delete files to true");
                    retVal.DeleteFiles = true;
                    // When the import dir did not set InputPath, the output path takes whatever
                    // InputPath holds. That is null if neither the arguments nor the environment
                    // supplied one.
                    if (string.IsNullOrEmpty(ddiPath))
                        retVal.OutputPath = retVal.InputPath;
                    else
                        retVal.OutputPath = ddiPath;
                    retVal.IgnoreArchiveFlag = true;
                }
            }
            return retVal;
        }


      

        /// <summary>
        /// Returns the InputFile list when it has entries; otherwise returns the filtered scan of
        /// InputPath. With neither set, it returns an empty array.
        /// </summary>
        public string[] GetInputFiles()
        {
            if (InputFile.Count > 0)
                return InputFile.ToArray();
            else if (!string.IsNullOrEmpty(InputPath))
            {

                // Reads top-level files only; Directory.GetFiles throws if InputPath does not
                // exist.
                string[] files = Directory.GetFiles(InputPath);
                List<string> filteredFiles = new List<string>();

                // Sorted by file name alone, so the directory part of each path does not affect
                // processing order.
                Array.Sort(files, new FileNameComparer());
                foreach (string file in files)
                {
                    

                    // Lower-casing makes the extension test case-insensitive, so "A.PDF" and
                    // "B.TIF" pass.
                    string fileExtension = Path.GetExtension(file).ToLower();

                    // Sidecar names swap the extension of the scan. For example, "scan1.pdf" gives
                    // "scan1.xml" and "scan1.json", plus "scan1.xml.err" and "scan1.json.err"
                    // below.
                    string metaFileNameXml = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".xml");
                    string metaFileNameJson = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".json");

                    string mdErrorXml = metaFileNameXml + ".err";
                    string mdErrorJson = metaFileNameJson + ".err";

                    if(fileExtension.Equals(".pdf") || fileExtension.Equals(".tiff") || fileExtension.Equals(".tif"))
                    {
                        // A scan is kept only when none of its four sidecars exist. A scan that
                        // already has a meta file or an error marker beside it is therefore left
                        // out of later runs.
                        if (!File.Exists(metaFileNameXml) && !File.Exists(metaFileNameJson) && !File.Exists(mdErrorXml) && !File.Exists(mdErrorJson))
                            filteredFiles.Add(file);
                    }
                }

                return filteredFiles.ToArray();
            }
            else return new string[0];
        }

        /// <summary>
        /// Rooted paths pass through unchanged; relative ones are anchored to InputPath, or to the
        /// current directory when InputPath is empty. For example, "Archive" with InputPath "in"
        /// returns Path.Combine("in", "Archive").
        /// </summary>
        public string CompletePath(string path, bool createDirectory = false)
        {
            if (!Path.IsPathRooted(path))
            {
                if (!string.IsNullOrEmpty(InputPath))
                    path = Path.Combine(InputPath, path);
                else
                    path = Path.Combine(Environment.CurrentDirectory, path);
            }
            // Creates the folder only when asked; Directory.CreateDirectory also creates any
            // missing parent folders.
            if (createDirectory)
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            return path;

        }

        class FileNameComparer : IComparer<string>
        {
            #region IComparer<string> Members

            public int Compare(string x, string y)
            {
                // Compares only the final name component with string.Compare, which uses the
                // current culture's ordering.
                return string.Compare(Path.GetFileName(x), Path.GetFileName(y));
            }

            #endregion
        }
        #endregion


        #region Singleton
        /// <summary>
        /// Returns the last constructed instance, or null before any instance exists.
        /// </summary>
        public static BarcodeSplitOptions Singleton
        {
            get { return m_singleton; }
        }

        #endregion

        #region JSON Serialization
        /// <summary>
        /// Copies through a JSON round trip, so only what Newtonsoft serializes with default
        /// settings carries over. Because the copy is constructed, it also becomes the Singleton.
        /// </summary>
        public BarcodeSplitOptions Clone()
        {
            return BarcodeSplitOptions.FromJson(this.ToJson());
        }

        /// <summary>
        /// Produces a copy that differs only in InputPath, so CompletePath on the copy resolves
        /// relative folders under the new path.
        /// </summary>
        public BarcodeSplitOptions CloneWithInputPath(string inputPath)
        {
            BarcodeSplitOptions clone = Clone();
            clone.InputPath = inputPath;
            return clone;
        }

        public string ToJson()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();

            // Default settings write every public readable property, with unset nullable and
            // reference values written as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, settings);
        }

        public static BarcodeSplitOptions FromJson(string json)
        {
            // Deserialization uses the public constructor and then the property setters. The
            // DocMinPageCount side effect on DocMaxPageCount therefore applies here as well.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<BarcodeSplitOptions>(json);
        }

        public void ToFile(string fileName)
        {
            string json = ToJson();
            // Encoding.UTF8 makes File.WriteAllText write a byte-order mark at the start of the
            // file.
            File.WriteAllText(fileName, json, Encoding.UTF8);
        }
        #endregion

        /// <summary>
        /// Engine used when neither arguments nor serialized settings give one.
        /// </summary>
        private BarcodeEngineType m_engineType = BarcodeEngineType.Softek;
        private string m_exitScript = null;
    }
}
