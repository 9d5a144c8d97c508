/*
 * Turns a folder of scanned files into barcode-split documents. SplitByBarcode first waits until
 * the input files are unlocked and have stopped arriving. It then sorts them into groups: one per
 * file in multipage mode, otherwise by a file-name prefix or a regular expression, either per
 * group id or all in one group. Each group is sorted, re-checked for locks, read by a single
 * shared BarcodeReader and passed through BarcodeSplitter preview and clip. Groups whose
 * processing throws are moved to the damaged-files directory. The static logger is shared with
 * InitLogAppenders, which can redirect file output before the run.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;
using Belveza.Imaging.Barcode;
using System.Text.RegularExpressions;

namespace Belveza.Imaging.Barcode
{
    public class DocumentProcessorClient
    {
        /// <summary>
        /// One input file with the group id and optional page index parsed from its name; the sort
        /// key for pages within a group.
        /// </summary>
        class GroupFile : IComparable<GroupFile>
        {
            public int? PageIndex { get; set; }
            public string GroupId { get; set; }
            public string FileName { get; set; }

            /// <summary>
            /// These conversions let a GroupFile go wherever a path string is expected, such as
            /// File.Move and Path methods, and let a bare path string be added to GroupFiles,
            /// leaving GroupId and PageIndex null.
            /// </summary>
            public static implicit operator string(GroupFile gf) { return gf.FileName; }
            public static implicit operator GroupFile(string fileName) { return new GroupFile() { FileName = fileName }; }

            /// <summary>
            /// Returns just the paths in list order, the form CheckFileLock and the newline-joined
            /// reader input need.
            /// </summary>
            public static string[] ToStringArray(IList<GroupFile> groupFiles)
            {
                var fileNames = new List<string>();
                foreach (var groupFile in groupFiles)
                {
                    fileNames.Add(groupFile.FileName);
                }
                return fileNames.ToArray();
            }

            public override string ToString()
            {
                return FileName;
            }

            /// <summary>
            /// Orders by GroupId, then by numeric PageIndex when both sides have one, otherwise by
            /// file name. With indexes 2 and 10, page 2 sorts first, whereas comparing the names
            /// A_10 and A_2 would put A_10 first.
            /// </summary>
            public int CompareTo(GroupFile other)
            {
                var n = this.GroupId.CompareTo(other.GroupId);
                if (n == 0)
                {
                    if (PageIndex.HasValue && other.PageIndex.HasValue)
                        return PageIndex.Value.CompareTo(other.PageIndex.Value);
                    else
                        return this.FileName.CompareTo(other.FileName);
                }
                else return n;
            }
        }

        /// <summary>
        /// The files that are read and clipped together as one unit.
        /// </summary>
        class Group
        {
            public List<GroupFile> GroupFiles { get; set; } = new List<GroupFile>();
        }

        private BarcodeSplitOptions options;

        /// <summary>
        /// A null or empty inputPath keeps the passed options object; otherwise the field holds
        /// whatever CloneWithInputPath returns.
        /// </summary>
        public DocumentProcessorClient(BarcodeSplitOptions options, string inputPath = null)
        {
            this.options = options;

            if (!string.IsNullOrEmpty(inputPath))
            {
                this.options = options.CloneWithInputPath(inputPath);
            }
        }

        /// <summary>
        /// Walks every FileAppender in the logger's repository, not only ones tied to this class.
        /// ActivateOptions is needed so the new File path is actually opened.
        /// </summary>
        protected void InitLogAppenders()
        {
            if (!string.IsNullOrEmpty(options.LogFileName))
            {
                var repository = log.Logger.Repository;
                foreach (var appender in repository.GetAppenders())
                {
                    if (appender is log4net.Appender.FileAppender)
                    {
                        var fileAppender = (log4net.Appender.FileAppender)appender;
                        fileAppender.File = options.LogFileName;
                        fileAppender.ActivateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Passing true leaves the log4net file appenders as configured.
        /// </summary>
        public void SplitByBarcode(bool ignoreLogSettings = false)
        {
            if (!ignoreLogSettings) InitLogAppenders();

            if (log.IsInfoEnabled) log.InfoFormat("Starting barcode reader in silent mode ...");
            // One reader serves every group and is disposed when the method ends.
            using (BarcodeReader br = new BarcodeReader(null))

            {
                var files = options.GetInputFiles();

                // Milliseconds slept between lock and age checks.
                int pollInterval = 100;
                // Passed by ref to CheckFileLock and not reset afterwards, so its value carries
                // over into the per-group waits below.
                DateTime maxCreated = DateTime.MinValue;
                var now = DateTime.Now;
                BarcodeSplitter bs = new BarcodeSplitter(options);

                // Loops until no file is locked and the newest creation time is at least
                // options.Wait seconds old, e.g. with Wait = 5, a file created 3 s ago holds the
                // loop for about 2 s more. The file list is re-read each round so pages that
                // arrive late are included.
                while (!bs.CheckFileLock(files.ToArray(), ref maxCreated)
                    || (now - maxCreated).TotalSeconds < options.Wait)
                {
                    Thread.Sleep(pollInterval);
                    now = DateTime.Now;
                    files = options.GetInputFiles();
                }

                // Dumps every public option through reflection; a getter that throws is skipped so
                // logging can never abort the run.
                if (files.Length > 0)
                {
                    foreach (var pi in options.GetType().GetProperties())
                    {
                        try
                        {
                            if (log.IsInfoEnabled) log.InfoFormat("{0} --> {1}", pi.Name, pi.GetValue(options, null));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (log.IsInfoEnabled)
                {
                    log.InfoFormat("Current directory: {0}", Environment.CurrentDirectory);
                    log.InfoFormat("User name: {0}", Environment.UserName);
                    log.InfoFormat("Domain name: {0}", Environment.UserDomainName);
                    log.InfoFormat("Interactive: {0}", Environment.UserInteractive);

                    log.InfoFormat("Render-DPI: {0}", options.RenderDPI);
                    log.InfoFormat("Barcode-Engine: {0}", options.EngineType);
                }

                // Keys are file names in multipage mode, group ids when grouping, or the first
                // file's name when everything goes into one group.
                Dictionary<string, Group> groups = new Dictionary<string, Group>();
                // Built once for all files; when no pattern is set, ids come from an underscore
                // split instead.
                var grpRegEx = !string.IsNullOrEmpty(options.GroupRegex) ? new Regex(options.GroupRegex) : null;
                for (int i = 0; i < files.Length; i++)
                {
                    string fileName = Path.GetFileName(files[i]);
                    Group fileGroup = null;
                    // Every file becomes its own group. Dictionary.Add throws if two files share a
                    // name.
                    if (options.Multipage)
                    {
                        fileGroup = new Group();
                        fileGroup.GroupFiles.Add(files[i]);
                        groups.Add(fileName, fileGroup);
                    }
                    else
                    {
                        int? pageIndex = null;
                        string groupId = null;
                        if (grpRegEx == null)
                        {
                            // The id is the text before the first underscore, e.g. 123_p1.tif
                            // gives 123; a name without an underscore is its own id. PageIndex
                            // stays null, so pages sort by file name.
                            groupId = fileName.Split('_')[0];
                        }
                        else
                        {
                            var m = grpRegEx.Match(fileName);
                            // A file that does not match is left out of every group and is never
                            // read or moved.
                            if (!m.Success) continue;
                            // Named groups GroupId and PageIndex are preferred; if GroupId is
                            // empty, positional groups 1 and 2 are used, so ^(\d+)_(\d+) on
                            // 42_3.tif gives id 42 and page 3. An absent group yields an empty
                            // value.
                            groupId = m.Groups["GroupId"].Value;
                            var pageIndexText = m.Groups["PageIndex"].Value;
                            if (string.IsNullOrEmpty(groupId))
                            {
                                groupId = m.Groups[1].Value;
                                pageIndexText = m.Groups[2].Value;
                            }
                            // Non-numeric page text makes Convert.ToInt32 throw here, before any
                            // group's try block is reached.
                            if (!string.IsNullOrEmpty(pageIndexText))
                                pageIndex = Convert.ToInt32(pageIndexText);
                        }

                        // With Groups off, every file lands in the single group created for the
                        // first file.
                        if (options.Groups)
                        {
                            if (groups.ContainsKey(groupId)) fileGroup = groups[groupId];
                            else groups.Add(groupId, fileGroup = new Group());
                        }
                        else
                        {
                            if (groups.Count == 0)
                                groups.Add(fileName, fileGroup = new Group());
                            else
                                fileGroup = groups.Values.ToArray()[0];
                        }

                        fileGroup.GroupFiles.Add(new GroupFile { FileName = files[i], PageIndex = pageIndex, GroupId = groupId });

                    }
                }

                foreach (var fileGroup in groups.Values)
                {
                    // Sorting puts pages in CompareTo order before they are joined for the reader.
                    fileGroup.GroupFiles.Sort();

                    // The group's own files are checked again under the same lock and Wait rule;
                    // the file list is not re-read here.
                    now = DateTime.Now;
                    while (!bs.CheckFileLock(GroupFile.ToStringArray(fileGroup.GroupFiles), ref maxCreated) || (now - maxCreated).TotalSeconds < options.Wait)
                    {
                        Thread.Sleep(pollInterval);
                        now = DateTime.Now;
                    }

                    br.BarcodeRegEx = options.BarcodeRegEx;
                    br.BarcodeType = options.BarcodeType;
                    if (!string.IsNullOrEmpty(options.ProfileName)) br.ProfileName = options.ProfileName;

                    // Names the phase for the final error message when an exception is caught.
                    var currentStep = "reading barcodes";
                    try
                    {
                        // The reader takes all paths of the group as one newline-separated string.
                        var barResults = br.ReadBarcodes(string.Join("\n", GroupFile.ToStringArray(fileGroup.GroupFiles)), options.RenderDPI);

                        var sawBarcode = false;
                        foreach (BarcodeResult barcodeResult in barResults)
                        {
                            if (barcodeResult.Barcodes.Count > 0)
                            {
                                sawBarcode = true;
                                break;
                            }
                        }

                        // Only multipage groups are moved for lacking a barcode; in other modes,
                        // files with no barcode go on to preview and clip.
                        if ((!sawBarcode) && (options.Multipage))
                        {
                            string noBarCodeDir = options.CompletePath(options.NoBarcodeDir, true);
                            if (log.IsInfoEnabled) log.InfoFormat("No barcode found in files. Moving to NoBarcode directory " + noBarCodeDir);
                            foreach (var file in fileGroup.GroupFiles)
                            {
                                try
                                {
                                    // attempt to move original file
                                    File.Move(file, Path.Combine(noBarCodeDir, Path.GetFileName(file)));
                                }
                                catch (Exception)
                                {
                                    // attempt to create a similar name
                                    try
                                    {
                                        // Fallback when the plain move fails, e.g. because the
                                        // target exists: doc.tif becomes doc.<yyyyMMddHHmmss>.tif.
                                        // If that also fails, the file stays where it is and the
                                        // error is logged.
                                        DateTime currentTime = DateTime.Now;
                                        string newFileName = Path.GetFileNameWithoutExtension(file) +
                                            "." + currentTime.ToString("yyyyMMddHHmmss") +
                                            Path.GetExtension(file);
                                        string newFilePath = Path.Combine(noBarCodeDir, newFileName);

                                        File.Move(file, newFilePath);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (log.IsErrorEnabled) log.Error(string.Format("Error moving file {0} to NoBarcode directory: ", file), ex);
                                    }
                                }
                            }
                        }

                        // Preview must run first, since its results are the clip input.
                        var previewResults = bs.PreviewDocuments(barResults);
                        currentStep = "clipping documents";
                        bs.ClipDocuments(previewResults);
                    }
                    catch (Exception exc)
                    {
                        // Any exception while reading, moving, previewing or clipping sends the
                        // whole group to the damaged directory.
                        if (log.IsErrorEnabled) log.Error("File is damaged. Moving file to damaged dir");
                        string damagedDir = options.CompletePath(options.DamagedFilesBackupDir, true);
                        // Non-multipage groups get a timestamp subfolder; "_1" is appended until
                        // the name is unused, e.g. T, then T_1, then T_1_1. If creation fails, the
                        // moves are still attempted.
                        if (!options.Multipage)
                        {
                            damagedDir = Path.Combine(damagedDir, DateTime.Now.ToString("yyyyMMddHHmmss"));
                            while (Directory.Exists(damagedDir))
                            {
                                damagedDir = damagedDir + "_1";
                            }
                            try
                            {
                                Directory.CreateDirectory(damagedDir);
                            }
                            catch (Exception ex)
                            {
                                if (log.IsErrorEnabled) log.Error(string.Format("Error creating directory {0}: ", damagedDir), ex);
                            }
                        }

                        foreach (var file in fileGroup.GroupFiles)
                        {
                            try
                            {
                                // attempt to move original file
                                File.Move(file, Path.Combine(damagedDir, Path.GetFileName(file)));
                            }
                            catch (Exception)
                            {
                                // attempt to create a similar name
                                try
                                {
                                    DateTime currentTime = DateTime.Now;
                                    string newFileName = Path.GetFileNameWithoutExtension(file) +
                                        "." + currentTime.ToString("yyyyMMddHHmmss") +
                                        Path.GetExtension(file);
                                    string newFilePath = Path.Combine(damagedDir, newFileName);

                                    File.Move(file, newFilePath);
                                }
                                catch (Exception ex)
                                {
                                    if (log.IsErrorEnabled) log.Error(string.Format("Error moving file {0} to Damaged directory: ", file), ex);
                                }
                            }
                        }
                        // The exception is logged and not rethrown, so the remaining groups are
                        // still processed.
                        if (log.IsErrorEnabled) log.ErrorFormat("Error while {0}: {1}", currentStep, exc.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Named after the declaring type, so it is this class's logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
