/*
 * Turns barcode recognition results into split documents in two stages. PreviewDocuments groups
 * the scanned pages into BarcodeSplitPreviewResult entries and flags each entry with
 * SplitResultCode. ClipDocuments then writes each entry to a new file, deletes or archives the
 * sources, and finally runs an optional exit script. Both stages read the BarcodeSplitOptions
 * instance given to the constructor, so Multipage must have the same value in both for the ':N'
 * page names to be read back. In multipage mode the preview builds these names and the clip stage
 * strips them with a regex before it opens a source. A meta file, either XML or filled from an
 * embedded es8 template, can be written for each output document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Belveza.Imaging.BarcodeLegacy;
using System.ComponentModel;
using System.Xml;
using Belveza.Imaging.DX;
using Belveza.Imaging.Barcode;
namespace Belveza.Imaging.Barcode
{
    public class BarcodeSplitter
    {
        /// <summary>
        /// Splitter results
        /// </summary>
        public class BarcodeSplitPreviewResult : IComparable<BarcodeSplitPreviewResult>
        {
            /// <summary>
            /// Starts with empty lists and a fresh Guid, so every instance gets its own Id, which
            /// CompareTo orders by.
            /// </summary>
            public BarcodeSplitPreviewResult()
            {
                Results = new BindingList<BarcodeResult>();
                Pages = new BindingList<BarcodePage>();
                Id = Guid.NewGuid();
            }

            public Guid Id { get; set; }

            /// <summary>
            /// Splitted document's barcode
            /// </summary>
            public Barcode Barcode { get; set; }

            /// <summary>
            /// Written out only by the XML meta file, as a DISPLAYNAME key, and only when it is not
            /// empty.
            /// </summary>
            public string DisplayName { get; set; }


            /// <summary>
            /// Splitter result code
            /// </summary>
            public SplitResultCode ResultCode { get; set; }

            /// <summary>
            /// The new document file name
            /// </summary>
            public string ResultFileName { get; set; }

            /// <summary>
            /// Holds one entry per page of the split document, in output order. ClipDocuments
            /// writes the pages in this order and sets IsBlank on the pages the writer rejects as
            /// blank.
            /// </summary>
            public BindingList<BarcodePage> Pages { get; set; }

 

            /// <summary>
            /// In variable mode this holds only the recognition result that opened the document;
            /// pages that join later are added to Pages alone. In fixed mode it holds every result
            /// of the chunk.
            /// </summary>
            public BindingList<BarcodeResult> Results { get; set; }



            /// <summary>
            /// Takes at most one barcode per result: the first one, or with duplicateCheck the
            /// first one not already collected (by Barcode's equality). The inner break then moves
            /// on to the next result. Example: results with [A,B] and [A,C] give [A,A] without the
            /// check and [A,C] with it.
            /// </summary>
            public Barcode[] GetBarcodes(bool duplicateCheck)
            {
                List<Barcode> ret = new List<Barcode>();
                foreach (BarcodeResult result in Results)
                {
                    foreach (Barcode item in result.Barcodes)
                    {
                        if (!duplicateCheck || !ret.Contains(item)) 
                        { ret.Add(item); break; }
                    }
                }
                return ret.ToArray();
            }


            /// <summary>
            /// Reads AutoRotate from the global BarcodeSplitOptions.Singleton, not from the options
            /// given to a splitter. Returns 180 when the barcode was read ForwardInverted or
            /// ReverseInverted, and 0 otherwise, including for a null Barcode.
            /// </summary>
            public int GetDefaultRotation()
            {
                int ret = 0;
                if (Barcode != null)
                {
                    if (BarcodeSplitOptions.Singleton.AutoRotate)
                    {
                        if (Barcode.Direction == BarcodeReadDirection.ForwardInverted) ret = 180;
                        else if (Barcode.Direction == BarcodeReadDirection.ReverseInverted) ret = 180;
                    }
                }
                return ret;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public int CompareTo(BarcodeSplitPreviewResult other)
            {
                // Compares other to this, so sorting orders by Id descending. Since Ids are random
                // Guids, that order has no link to page order. A null other throws
                // NullReferenceException.
                return other.Id.CompareTo(Id);
            }

            /// <summary>
            /// Returns true if the splitter document consists of a single file
            /// </summary>
            public bool IsSingleFile()
            {
                // Counts distinct page file names and is true only for exactly one, so a document
                // with no pages gives false. Multipage entries such as 'a.tif:0' and 'a.tif:1'
                // count as two names, so a multipage document counts as single only when it holds
                // one page.
                bool ret = false;
                List<String> files = new List<string>();
                foreach (var page in Pages)
                {
                    if (!files.Contains(page.FileName))
                    {
                        files.Add(page.FileName);
                    }
                }
                ret = files.Count == 1;
                return ret;
            }

            public int EmptyPageCount
            {
                get
                {
                    // Counts pages flagged IsBlank. ClipDocuments sets that flag only when the
                    // writer throws BlankPageException, so the count is 0 before clipping.
                    int ret = 0;
                    foreach (var page in Pages)
                    {
                        if (page.IsBlank) { ret++; }
                    }
                    return ret;
                }
            }
        }


        /// <summary>
        /// Splitting result code
        /// </summary>
        [Flags]
        public enum SplitResultCode
        {
            /// <summary>
            /// Values combine as flags, for example NoBarcode | PageCountError. OK is 0, so any
            /// non-zero code means at least one problem.
            /// </summary>
            OK = 0, 
            MultipleBarcodes = 2, 
            NoBarcode = 4,
            PageCountError = 8
        }




        /// <summary>
        /// Options shared by preview, clipping and meta file writing; they are read anew on each
        /// call.
        /// </summary>
        private BarcodeSplitOptions m_clipOptions = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clipOptions"></param>
        public BarcodeSplitter(BarcodeSplitOptions clipOptions)
        {
            m_clipOptions = clipOptions;
        }

        private static string getFileNamePart(string value)
        {
            // Replaces each character listed by Path.GetInvalidFileNameChars with '_' and keeps
            // the length. For example, 'A/B' becomes 'A_B', and on Windows 'X:1' becomes 'X_1'. A
            // null value throws at value.Length.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                sb.Append(Array.IndexOf(invalidChars, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fixed mode runs only when a minimum above 0 equals the maximum. A missing maximum becomes
        /// -1, which never matches, so it falls to variable mode.
        /// </summary>
        public BarcodeSplitPreviewResult[] PreviewDocuments(BarcodeResultCollection coll)
        {
            List<BarcodeSplitPreviewResult> ret = new List<BarcodeSplitPreviewResult>();

            // Examples: a minimum and maximum of 3 select fixed mode. A minimum of 3 with no
            // maximum gives -1 and variable mode, and so does a minimum of 0 with a maximum of 0.
            int maxPageCount = m_clipOptions.DocMaxPageCount.HasValue ? m_clipOptions.DocMaxPageCount.Value : -1;
            if (m_clipOptions.DocMinPageCount > 0 && m_clipOptions.DocMinPageCount == maxPageCount)
            {
                this.previewDocumentsFixedPage(coll, ret);
            }
            else
            {
                this.previewDocumentsVariablePage(coll, ret);
            }
            return ret.ToArray();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="ret"></param>
        private void previewDocumentsVariablePage(BarcodeResultCollection coll, List<BarcodeSplitPreviewResult> ret)
        {

            // Works in two passes. First, in Multipage mode, each file is expanded into one result
            // per page. Then consecutive page results are grouped: a barcode page opens a new
            // document unless it repeats the current barcode text, and a page without a barcode
            // joins the current document.
            int resultsIndex = 0;
            BarcodeSplitPreviewResult docResult = null;
            int globalIndex = 0;
            if (m_clipOptions.Multipage)
            {
                // Entries are named 'file:N' with N zero-based, so a barcode with PageIndex 2
                // lands on 'file:1'.
                BarcodeResultCollection mcoll = new BarcodeResultCollection();

                foreach (var item in coll)
                {
                    // Page count of the whole file, used to add entries for pages that carry no
                    // barcode.
                    int pageCount = DevExpressTools.GetPageCount(item.FileName);
                    // Index of the last entry before this file's entries; the file's pages without
                    // a barcode are inserted after it.
                    int offset = mcoll.Count - 1;
                    foreach (var barcode in item.Barcodes)
                    {
                        string fileName = item.FileName + ":" + (barcode.PageIndex - 1);
                        BarcodeResult br = mcoll.GetByFileName(fileName);
                        if (br == null)
                        {
                            br = new BarcodeResult();
                            br.Duration = item.Duration;
                            br.FileName = fileName;
                            mcoll.Add(br);
                        }
                        br.Barcodes.Add(barcode);
                    }

                    // OtherBarcodes are kept only for files with no main barcode at all. They
                    // attach to page entries but never open documents, since grouping reads only
                    // Barcodes.
                    if (item.Barcodes.Count == 0)
                    {
                        foreach (var barcode in item.OtherBarcodes)
                        {
                            string fileName = item.FileName + ":" + (barcode.PageIndex - 1);
                            BarcodeResult br = mcoll.GetByFileName(fileName);
                            if (br == null)
                            {
                                br = new BarcodeResult();
                                br.Duration = item.Duration;
                                br.FileName = fileName;
                                mcoll.Add(br);
                            }
                            br.OtherBarcodes.Add(barcode);
                        }
                        
                    }

                    // Adds the pages that have no barcode. Each one goes straight after the last
                    // known page of the same file, keeping page order; while no page of the file
                    // has been seen, it goes before the file's first barcode page.
                    for (int pageIndex = 0; pageIndex < pageCount; pageIndex++) 
                    {
                        // Example: a 3-page file whose only barcode is on ':1', with offset -1,
                        // starts as [':1']. Then ':0' is inserted at 0, ':1' is found so offset
                        // becomes 1, and ':2' is inserted at 2, giving [':0',':1',':2'].
                        string fileName = item.FileName + ":" + pageIndex;
                        BarcodeResult br = mcoll.GetByFileName(fileName);
                        if (br == null)
                        {
                            br = new BarcodeResult();
                            br.Duration = item.Duration;
                            br.FileName = fileName;
                            mcoll.Insert(offset+1, br); offset++; 
                        }
                        else
                        {
                            offset = mcoll.IndexOf(br);
                        }
                    }
                }
                // From here on, grouping runs over the per-page entries instead of the per-file
                // results.
                coll = mcoll;
            }
            while (resultsIndex < coll.Count)
            {
                BarcodeResult result = coll[resultsIndex];

                // Only the first main barcode of a page counts for grouping.
                Barcode barcode = (result.Barcodes.Count > 0 ? result.Barcodes[0] : null);

                // The first page opens the first document, whether or not it has a barcode.
                if (docResult == null)
                {
                    docResult = new BarcodeSplitPreviewResult();
                    docResult.Barcode = barcode;
                    docResult.Results.Add(result);
                }
                else
                {
                    bool added = false;
                    // A page without a barcode joins a document without a barcode, so the pages
                    // before the first barcode form one NoBarcode document.
                    if (docResult.Barcode == null && barcode == null) { added = true; }
                    else if (docResult.Barcode != null && barcode != null) 
                    {
                        // With SplitSameBarcodes set, added stays false and every barcode page
                        // opens a new document. Otherwise a case-insensitive text match joins it.
                        // Example: pages [none, A, none, a, B] give the documents [none], [A,
                        // none, a] and [B].
                        if (!m_clipOptions.SplitSameBarcodes) added = (String.Compare(docResult.Barcode.Text, barcode.Text, true) == 0);
                    }
                    else if (docResult.Barcode != null && barcode == null) 
                    {
                        //Für die letzten Seiten (nach der letzten Trennseite) wird kein Barcode
                        //gefunden. Diese werden dem letzten Dokument zugeordnet.
                        added = true; 
                    }

                    // A barcode page after a document without a barcode matches none of the
                    // branches above, so it too ends up here and opens a new document.
                    if (!added)
                    {
                        // Closing the current document before starting the next keeps ret in page
                        // order.
                        ret.Add(docResult);
                        docResult = new BarcodeSplitPreviewResult();
                        docResult.Barcode = barcode;
                        docResult.Results.Add(result);
                    }
                }

                // Every page goes into Pages, whichever branch ran. PageIndex is a running count
                // across all documents, and FileName keeps any ':N' suffix for the clip stage to
                // parse.
                BarcodePage page = new BarcodePage();
                page.PageIndex = globalIndex++;
                page.FileName = result.FileName;
                docResult.Pages.Add(page);
                resultsIndex++;
            }
            // Closes the last document. With an empty collection, docResult stays null and ret
            // stays empty.
            if (docResult != null) ret.Add(docResult);

            #region ** check for pagecount error **

            // Only the minimum is checked: with a minimum of 2, a one-page document gets
            // PageCountError. This mode sets no MultipleBarcodes.
            if (m_clipOptions.DocMinPageCount > 0)
            {
                foreach (var item in ret)
                {
                    if (item.Pages.Count < m_clipOptions.DocMinPageCount)
                    {
                        item.ResultCode |= SplitResultCode.PageCountError;
                    }
                }
            }
            #endregion

            foreach (var item in ret)
            {
                // Flags are OR-ed, so a short document without a barcode ends up with NoBarcode |
                // PageCountError.
                if (item.Barcode == null)
                {
                    item.ResultCode |= SplitResultCode.NoBarcode;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="coll"></param>
        /// <param name="ret"></param>
        private void previewDocumentsFixedPage(BarcodeResultCollection coll, List<BarcodeSplitPreviewResult> ret)
        {
            //implement mindocumentcount only
            int resultIndex = 0;
            // Cuts the results into consecutive chunks of DocMinPageCount entries, counting each
            // result as one page. For example, 7 results with a minimum of 3 give chunks of 3, 3
            // and 1, and the last chunk gets PageCountError. Results are not expanded per page
            // here, even in Multipage mode.
            while (resultIndex < coll.Count)
            {
                int pageCounter = 0;
                BarcodeSplitPreviewResult docResult = new BarcodeSplitPreviewResult();
                // PreviewDocuments comes here only with a DocMinPageCount above 0, so every pass
                // takes at least one result.
                while (pageCounter < m_clipOptions.DocMinPageCount)
                {
                    BarcodeResult result = coll[resultIndex];

                    // Each result counts as a single page, so one BarcodePage with PageIndex 0 is
                    // added per result.
                    int resultPageCount = 1;

                    pageCounter += resultPageCount;
                    docResult.Results.Add(result);
                    for (int j = 0; j < resultPageCount; j++)
                    {
                        BarcodePage page = new BarcodePage();
                        page.PageIndex = j;
                        page.FileName = result.FileName;
                        docResult.Pages.Add(page);
                    }

                    resultIndex++;

                    // Ends the chunk early when the input runs out, leaving pageCounter below the
                    // minimum.
                    if (resultIndex == coll.Count) 
                    { 
                        break; 
                    }
                }

                // The distinct barcodes of the chunk, at most one per result, decide the code. One
                // gives OK and becomes the document barcode, none gives NoBarcode, and more than
                // one gives MultipleBarcodes.
                Barcode[] barcodes = docResult.GetBarcodes(true);

                if (barcodes.Length == 1)
                {
                    docResult.ResultCode = SplitResultCode.OK;
                    docResult.Barcode = barcodes[0];
                }
                else if (barcodes.Length == 0)
                {
                    docResult.ResultCode = SplitResultCode.NoBarcode;
                }
                else if (barcodes.Length > 1)
                {
                    docResult.ResultCode = SplitResultCode.MultipleBarcodes;
                }
                // OR-ed onto the code set above, so a short last chunk can read NoBarcode |
                // PageCountError.
                if ((m_clipOptions.DocMinPageCount > 0) && (pageCounter < m_clipOptions.DocMinPageCount))
                {
                    docResult.ResultCode |= SplitResultCode.PageCountError;
                }
                ret.Add(docResult);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="results"></param>
        public void ClipDocuments(BarcodeSplitPreviewResult[] results)
        {
            // Sources queued in filesToMove are deleted or archived only after the loop over all
            // documents. outputDir carries over between iterations: when OutputPath is empty, it
            // is filled from the first written document's folder, and later documents use that
            // same folder, as does a relative archive path.
            string outputDir = m_clipOptions.OutputPath;
            OutputFormat format = m_clipOptions.OutputFormat;

            #region  ** create unqique basename **

            // One timestamp per call; the document index i, not the clock, keeps the names from
            // one call apart.
            DateTime modTime = DateTime.Now;
            string baseName = modTime.ToString("yyyyMMddHHmmss");
            #endregion


            // Sources to delete or archive once all documents are handled; the writer path adds
            // each file only once.
            List<string> filesToMove = new List<string>();

            for (int i = 0; i < results.Length; i++)
            {
                BarcodeSplitPreviewResult item = results[i];


                // A document with no pages produces no file.
                if (item.Pages.Count == 0) continue;
                // In Silent mode, flagged documents are written as well, under the same naming
                // rule.
                if (!m_clipOptions.Silent && item.ResultCode != 0) continue; //Neu: nichts unternehmen, wenn Split nicht erfolgreich war

                // Matches a trailing ':N' page suffix, such as ':12' in 'scan.tif:12', and
                // captures the digits.
                Regex pageIndexRegex = new Regex(@"\:([0-9]+)$");

                string barcode = (item.Barcode == null ? String.Empty : item.Barcode.Text);


                string firstFileName = item.Pages[0].FileName;



                // Stripping the suffix gives the real path, used for the extension, the file time,
                // the folder and the format.
                Match match = pageIndexRegex.Match(firstFileName);
                bool hasPageSuffix = false;
                if (match.Success)
                {
                    firstFileName = firstFileName.Substring(0, firstFileName.Length - match.Value.Length);
                    hasPageSuffix = true;
                }


                string extension = Path.GetExtension(firstFileName);
                // Read before the file may be moved below, because once the path no longer exists
                // File.GetLastWriteTime cannot report the source's time.
                DateTime modDate = File.GetLastWriteTime(firstFileName);

                if (String.IsNullOrEmpty(outputDir))
                {
                    outputDir = Path.GetDirectoryName(firstFileName);
                }

                format = m_clipOptions.OutputFormat;
                // Auto picks TIF for .tif or .tiff sources and PDF for .pdf sources; any other
                // extension keeps Auto.
                if (format == OutputFormat.Auto)
                {
                    if ((extension.EndsWith(".tif", StringComparison.CurrentCultureIgnoreCase)) || 
                        (extension.EndsWith(".tiff", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        format = OutputFormat.TIF;
                    }
                    else if (extension.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                    {
                        format = OutputFormat.PDF;
                    }

                }
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                bool isSingleFile = item.IsSingleFile();

                string outBarcode = String.IsNullOrEmpty(barcode) ? "NoBarcode" : barcode;

                // A barcode containing '#', or the UseTickCount option, replaces the name part
                // with Environment.TickCount.
                if (m_clipOptions.UseTickCount || outBarcode.Contains("#")) outBarcode = Environment.TickCount.ToString();

                String ext = "." + format.ToString().ToLower();
                // Example: barcode 'Invoice', TIF output and i = 3 give
                // 'Invoice_<timestamp>_0003.tif' in outputDir. A document without a barcode starts
                // with 'NoBarcode' instead.
                string targetFileName = Path.Combine(outputDir, getFileNamePart(outBarcode) + "_" + baseName + "_" + i.ToString("0000") + ext);

                // Case-insensitive check of whether the source already has the output extension.
                bool hasOutputExtension = firstFileName.EndsWith(ext, true, null);

                // A whole single source file of the right type is taken as is, so no rotation or
                // blank page check is applied and ResultFileName is not set. With DeleteFiles it
                // is moved; with only ArchiveFiles it is copied and then queued for archiving.
                if (isSingleFile && hasOutputExtension && !hasPageSuffix)
                {
                    if ((m_clipOptions.DeleteFiles || m_clipOptions.ArchiveFiles))
                    {
                        if (m_clipOptions.DeleteFiles)
                            File.Move(firstFileName, targetFileName);
                        else
                            File.Copy(firstFileName, targetFileName, true);
                        filesToMove.Add(firstFileName);
                    }
                    else File.Copy(firstFileName, targetFileName, true);
                }
                else
                {
                    try
                    {
                        // Otherwise every page is written again through the image writer, which
                        // also rotates pages and may reject blank ones.
                        using (DevExpressImageWriter writer = 
                                    new DevExpressImageWriter(targetFileName))
                        {
                            int itemRotation = item.GetDefaultRotation();
                            writer.BlankPagesConfidence = m_clipOptions.BlankPagesConfidence;

                            foreach (BarcodePage page in item.Pages)
                            {
                                // A page's own rotation overrides the document default from
                                // GetDefaultRotation.
                                int pageRotation = itemRotation;
                                if (page.Rotation.HasValue)
                                {
                                    pageRotation = page.Rotation.Value;
                                }

                                try
                                {
                                    string fileName = page.FileName;
                                    int pageIndex = page.PageIndex;

                                    match = pageIndexRegex.Match(fileName);
                                    if (match.Success)
                                    {
                                        fileName = fileName.Substring(0, fileName.Length - match.Length);
                                        // For a suffixed name, the suffix rather than the stored
                                        // PageIndex picks the source page; without Multipage, page
                                        // 0 is read.
                                        pageIndex = Convert.ToInt32(match.Groups[1].Value);
                                    }

                                    writer.WritePage(fileName, m_clipOptions.Multipage ? pageIndex : 0, 
                                                     pageRotation, false);
                                }
                                catch (BlankPageException)
                                {
                                    // Marks the page IsBlank for the BLANKPAGECOUNT meta key. When
                                    // a backup folder is set, the whole source file is copied
                                    // there; a relative folder is taken below the output file's
                                    // folder.
                                    string backupDir = m_clipOptions.BlankPagesBackupDir;
                                    page.IsBlank = true;
                                    if (!String.IsNullOrEmpty(backupDir))
                                    {
                                        if (!Path.IsPathRooted(backupDir))
                                        {
                                            backupDir = Path.Combine(Path.GetDirectoryName(targetFileName), backupDir);
                                        }
                                        if (!Directory.Exists(backupDir))
                                        {
                                            Directory.CreateDirectory(backupDir);
                                        }
                                        string backupTargetFile = Path.Combine(backupDir, Path.GetFileName(page.FileName));
                                        string backupSourceFile = page.FileName;
                                        // The copy below runs whether or not a ':N' suffix was
                                        // stripped; only the copy source loses the suffix.
                                        if (pageIndexRegex.IsMatch(backupSourceFile)) 
                                            backupSourceFile = backupSourceFile.Substring(0, backupSourceFile.LastIndexOf(":"));
                                            File.Copy(backupSourceFile, backupTargetFile, true);
                                    }
                                }

                                // Set after each page, so the option takes effect from the second
                                // page on; the first page is written with the writer's initial
                                // setting.
                                writer.DetectBlankPages = m_clipOptions.RemoveBlankPages;
                            }
                        }

                        // Sources are queued only after writing succeeded; an exception skips this
                        // step and leaves them in place.
                        if ((m_clipOptions.DeleteFiles || m_clipOptions.ArchiveFiles))
                        {
                            foreach (BarcodePage page in item.Pages)
                            {
                                string fileName = page.FileName;
                                match = pageIndexRegex.Match(fileName);
                                if (match.Success)
                                {
                                    fileName = fileName.Substring(0, fileName.Length - match.Length);
                                }
                                // File.Exists skips names that no longer resolve. Contains keeps a
                                // multipage file, which is listed once per page, to a single
                                // entry.
                                if (File.Exists(fileName))
                                {
                                    if (!filesToMove.Contains(fileName)) filesToMove.Add(fileName);
                                }
                            }
                        }

                        item.ResultFileName = targetFileName;
                    }
                    catch (Exception)
                    {
                        // The writer is already disposed when this runs, so the partial target can
                        // be deleted; the document gets no ResultFileName.
                        File.Delete(targetFileName);
                    }
                }


                if (m_clipOptions.WriteMetaFiles)
                {
                    // Passes the stripped first file name and the file time read before any move.
                    this.WriteBarcodeInfoFile(targetFileName, item, modDate, firstFileName);
                }
            }

            // Companion files: for each queued source, a sibling with the same base name and this
            // extension is queued too; for example 'scan.tif' with 'txt' adds 'scan.txt' if it
            // exists. ToArray iterates over a snapshot because the list grows inside the loop.
            if (!String.IsNullOrEmpty(m_clipOptions.DeleteAddExtension))
            {
                string ext = m_clipOptions.DeleteAddExtension;
                if (!ext.StartsWith(".")) ext = "." + ext;
                foreach (string file in filesToMove.ToArray())
                {
                    string addFile = Path.Combine(Path.GetDirectoryName(file),
                                       Path.GetFileNameWithoutExtension(file)) + ext;

                    if (File.Exists(addFile))
                    {
                        filesToMove.Add(addFile);
                    }
                }
            }


            string archiveDir = null;

            if (m_clipOptions.ArchiveFiles)
            {
                // A relative archive path is taken under outputDir as last set in the loop.
                archiveDir = m_clipOptions.ArchiveDir;
                if (!Path.IsPathRooted(archiveDir))
                {
                    archiveDir = Path.Combine(outputDir, archiveDir);
                }
                // Outside Multipage mode, each call gets its own timestamped subfolder, extended
                // with '_1' until the name is unused, for example '<timestamp>_1_1'.
                if (!m_clipOptions.Multipage)
                {
                    archiveDir = Path.Combine(archiveDir, DateTime.Now.ToString("yyyyMMddHHmmss"));
                    while (Directory.Exists(archiveDir)) { archiveDir += "_1"; }
                }
                if (!Directory.Exists(archiveDir)) Directory.CreateDirectory(archiveDir);
            }

            // Matches a trailing four-digit '_NNNN' counter in a file name.
            Regex indexRegex = new Regex(@"_([0-9]{4})$");

            foreach (var file in filesToMove)
            {
                // Each file is handled on its own; a failure on one is swallowed and the loop
                // moves on.
                try
                {
                    if (m_clipOptions.ArchiveFiles)
                    {
                        //Check for duplicate names ...
                        string targetFileName = Path.Combine(archiveDir, Path.GetFileName(file));

                        #region ** check for duplicate archive file name **
                        // Example: if 'scan.tif' exists, the next try is 'scan_0001.tif'. If that
                        // exists too, the counter is read, incremented and replaced, giving
                        // 'scan_0002.tif'.
                        while (File.Exists(targetFileName))
                        {
                            string fileName = Path.GetFileNameWithoutExtension(targetFileName);

                            int index = 1;

                            Match match = indexRegex.Match(fileName);
                            if (match.Success)
                            {
                                index = Convert.ToInt32(match.Groups[1].Value, 10) + 1;
                                fileName = fileName.Substring(0, fileName.Length - match.Length);
                            }

                            targetFileName = Path.Combine(Path.GetDirectoryName(targetFileName),
                                                          fileName + "_" + index.ToString("0000") + Path.GetExtension(targetFileName));
                        }
                        #endregion
                        File.Move(file, targetFileName);
                    }
                    else
                    {
                        if (File.Exists(file))
                        {
                            // Clearing attributes such as read-only lets File.Delete succeed.
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception) 
                { 
                    
                }
            }

            // Only a .ps1 exit script is run, through Windows PowerShell at a fixed path, with no
            // window. The script and the configured OutputPath are passed as quoted arguments, and
            // the call blocks until the script ends. A relative script path is resolved against
            // the folder of the executing assembly.
            if (!String.IsNullOrEmpty(m_clipOptions.ExitScript))
            {
                string ext = Path.GetExtension(m_clipOptions.ExitScript).ToLower();
                if (ext == ".ps1")
                {
                    string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string psFileName = null;
                    if (!Path.IsPathRooted(m_clipOptions.ExitScript))
                        psFileName = Path.Combine(assemblyDir, m_clipOptions.ExitScript);
                    else psFileName = m_clipOptions.ExitScript;

                    System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();

                    pInfo.UseShellExecute = false;
                    pInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    pInfo.CreateNoWindow = true;

                    pInfo.FileName = "c:\\Windows\\system32\\WindowsPowerShell\\v1.0\\powershell.exe";
                    pInfo.Arguments = "\"" + psFileName + "\" \"" + m_clipOptions.OutputPath + "\"";

 
                    using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(pInfo))
                    {
                        p.WaitForExit();
                    }
                }
            }
        }
 

        /// <summary>
        /// 
        /// </summary>
        /// <param name="files"></param>
        /// <param name="maxCreated"></param>
        /// <returns></returns>
        public bool CheckFileLock(string[] files, ref DateTime maxCreated)
        {
            // Returns true only if every file could be opened exclusively for reading and writing;
            // an empty array gives true. A failing file sets false but the loop goes on, and
            // maxCreated grows to the latest creation time among the files that opened. Attributes
            // are reset to Normal first, and that reset stays even if the open then fails.
            bool ret = true;
            foreach (var file in files)
            {
                try
                {

                    File.SetAttributes(file, FileAttributes.Normal);
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                    //Ermittele max Erstelldatum aller Seiten 
                    //-> wenn der Scanvorgang länger dauert (Queue), wird sonst ein falsches Ergebnis ermittelt
                    DateTime creationDate = File.GetCreationTime(file);
                    if (creationDate > maxCreated) maxCreated = creationDate;

                }
                catch (Exception)
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="baseFileName"></param>
        /// <param name="res"></param>
        /// <param name="lastWriteTime"></param>
        /// <param name="firstFileName"></param>
        public void WriteBarcodeInfoFile(string baseFileName, BarcodeSplitPreviewResult res, 
                                         DateTime lastWriteTime, string firstFileName=null )
        {
            // The es8 format, in any letter case, fills an embedded text template; any other or
            // empty MetaFileFormat writes the XML file instead.
            if (!String.IsNullOrEmpty(m_clipOptions.MetaFileFormat) && m_clipOptions.MetaFileFormat.ToLower() == "es8")
            {
                string templateName = "ES8TemplateFile";
                if (String.IsNullOrEmpty(m_clipOptions.MetaKeyName))
                {
                    templateName = "ES8TemplateFileNoKey";
                }

                // Example: 'ES8TemplateFile' resolves to
                // 'Belveza.Imaging.Barcode.Resources.ES8TemplateFile.txt' in this assembly.
                string templateResourceName = typeof(BarcodeSplitter).Namespace + ".Resources." + templateName + ".txt";
                // The document date is the current UTC time, not the lastWriteTime passed in; only
                // the XML format uses that one.
                DateTime docDate = DateTime.UtcNow;
                string barcode = res.Barcode == null ? String.Empty : res.Barcode.ToString();
                // Matches '#' followed by letters. The match is greedy, so '#DocDateISO' is read
                // as DocDateISO, not as DocDate followed by 'ISO'.
                Regex tokenRegex = new Regex("#(?<Name>[a-zA-Z]+)");
                CultureInfo ci = new CultureInfo("de-DE");

                Guid guid = Guid.NewGuid();

                // Appends to the full name, so 'x_0003.pdf' becomes 'x_0003.pdf.es8', whereas the
                // XML variant replaces the extension.
                string outputFileName = baseFileName + ".es8";

                List<string> additionalKeys = new List<string>();
                if (!String.IsNullOrEmpty(m_clipOptions.MetaOtherKeys))
                {
                    // The entries come in threes: key index, key name and key text.
                    additionalKeys.AddRange(m_clipOptions.MetaOtherKeys.Split('¶'));
                }
                using (Stream templateStream = typeof(BarcodeSplitter).Assembly.GetManifestResourceStream(templateResourceName))
                {
                    using (StreamReader reader = new StreamReader(templateStream))
                    {
                        string content = reader.ReadToEnd();
                        content = tokenRegex.Replace(content, (Match m)=>
                                                         {
                                                             // A token whose name has no case below is replaced
                                                             // with an empty string.
                                                             string value = string.Empty;
                                                             string name = m.Groups["Name"].Value;
                                                             switch (name)
                                                             {
                                                                 case "DocType":
                                                                     value = m_clipOptions.DocType;
                                                                     break;
                                                                 case "DocDate":
                                                                    value = docDate.ToString("dd.MM.yyyy", ci);
                                                                    break;
                                                                 case "DocDateISO":
                                                                    value = docDate.ToString("yyyyMMddHHmmss");
                                                                    break;
                                                                 case "Guid":
                                                                    value = "(" + guid.ToString().ToUpper() + ")";
                                                                    break;
                                                                 case "KeyValue":
                                                                    value = barcode;
                                                                    break;
                                                                 case "KeyName":
                                                                    value = m_clipOptions.MetaKeyName;
                                                                    break;
                                                                 case "KeyIndex":
                                                                    // Turns the zero-based option into a one-based
                                                                    // index, so 0 becomes 1.
                                                                    value = (m_clipOptions.MetaKeyIndex + 1).ToString();
                                                                    break;
                                                             }
                                                             return value;
                                                         });

                        if (additionalKeys.Count > 0)
                        {
                            // Each triple appends one section: '2¶Customer¶1234' adds '[KEY3]',
                            // 'KEYKEY=Customer' and 'KEYTEXT=1234' on separate lines.
                            for (int i = 0; i < additionalKeys.Count; i += 3)
                            {
                                int keyIndex = Convert.ToInt32(additionalKeys[i])+1;
                                content += "\r\n";
                                content += string.Format("[KEY{0}]\r\n", keyIndex);
                                content += "KEYKEY=" + additionalKeys[i + 1] + "\r\n";
                                content += "KEYTEXT=" + additionalKeys[i + 2];
                            }
                        }

                        // UTF-8 without a byte order mark.
                        Encoding targetEncoding = new UTF8Encoding(false);
                        File.WriteAllText(outputFileName, content, targetEncoding);


                    }
                }
            }
            else
            {
                writeBarcodeInfoFileXml(baseFileName, res, lastWriteTime, firstFileName);
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="baseFileName"></param>
        /// <param name="res"></param>
        /// <param name="lastWriteTime"></param>
        /// <param name="firstFileName"></param>
        private void writeBarcodeInfoFileXml(string baseFileName, BarcodeSplitPreviewResult res,
                                                DateTime lastWriteTime, string firstFileName = null)
        {

            // Without a given first file, the first page's name is used, which may still carry a
            // ':N' suffix.
            if (String.IsNullOrEmpty(firstFileName)) firstFileName = res.Pages[0].FileName;

            XmlDocument doc = new XmlDocument();
            // Layout: a 'document' root holding 'metadata', with 'key' elements carrying name,
            // value and priority, followed by 'docfilename'.
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("document"));

            XmlElement meta = (XmlElement)root.AppendChild(doc.CreateElement("metadata"));

            XmlElement xmlNode = null;


            xmlNode = (XmlElement)root.AppendChild(doc.CreateElement("docfilename"));
            xmlNode.InnerText = Path.GetFileName(baseFileName);


            xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
            xmlNode.SetAttribute("name", "DOCDATE");
            // The file time of the first source, formatted as yyyyMMddHHmmss.
            xmlNode.SetAttribute("value", lastWriteTime.ToString("yyyyMMddHHmmss"));
            xmlNode.SetAttribute("priority", "low");

            xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
            xmlNode.SetAttribute("name", "RESULTCODE");
            // Enum flag names, for example 'NoBarcode, PageCountError' for a combined code.
            xmlNode.SetAttribute("value", res.ResultCode.ToString());
            xmlNode.SetAttribute("priority", "low");


            xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
            xmlNode.SetAttribute("name", "FIRSTFILE");
            xmlNode.SetAttribute("value", Path.GetFileName(firstFileName));
            xmlNode.SetAttribute("priority", "low");

            xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
            xmlNode.SetAttribute("name", "PAGECOUNT");
            xmlNode.SetAttribute("value", res.Pages.Count.ToString());
            xmlNode.SetAttribute("priority", "low");

            xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
            xmlNode.SetAttribute("name", "BLANKPAGECOUNT");
            // Reflects the pages marked blank in ClipDocuments, which runs the writer before it
            // calls this.
            xmlNode.SetAttribute("value", res.EmptyPageCount.ToString());
            xmlNode.SetAttribute("priority", "low");

            if (!String.IsNullOrEmpty(res.DisplayName))
            {
                xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                xmlNode.SetAttribute("name", "DISPLAYNAME");
                xmlNode.SetAttribute("value", res.DisplayName);
                xmlNode.SetAttribute("priority", "low");
            }

            // Comma-separated names of split fields that get priority low; entries are not
            // trimmed, so ' B' does not match 'B'.
            List<string> lowMetaFields = new List<string>();

            if (!String.IsNullOrEmpty(m_clipOptions.LowMetaFields))
            {
                lowMetaFields.AddRange(m_clipOptions.LowMetaFields.Split(','));
            }

            // Pass 0 writes the document barcode as BARCODE1. Pass 1 writes the first result's
            // OtherBarcodes as OTHERBARCODE1, OTHERBARCODE2 and so on. A null document barcode
            // writes no BARCODE keys.
            for (int j = 0; j < 2; j++)
            {
                Barcode[] barcodes = null;
                string prefix = "";
                if (j == 0) barcodes = new Barcode[] { res.Barcode };
                else
                {
                    barcodes = new Barcode[0];
                    prefix = "OTHER";
                    if (res.Results.Count > 0)
                    {
                        barcodes = res.Results[0].OtherBarcodes.ToArray();
                    }
                }

                for (int i = 0; i < barcodes.Length; i++)
                {
                    string value;

                    int index = i + 1;

                    if (barcodes[i] == null)
                    {
                        continue;
                    }
                    else
                    {
                        value = barcodes[i].Text;
                    }

                    xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                    xmlNode.SetAttribute("name", prefix + "BARCODE" + index);
                    xmlNode.SetAttribute("value", value);
                    xmlNode.SetAttribute("priority", "low");

                    xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                    xmlNode.SetAttribute("name", prefix + "BARCODE" + index + "_TYPE");
                    xmlNode.SetAttribute("value", barcodes[i].Type);
                    xmlNode.SetAttribute("priority", "low");

                    xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                    xmlNode.SetAttribute("name", prefix + "BARCODE" + index + "_RECT");
                    // Rectangle written as 'x,y,width,height'.
                    xmlNode.SetAttribute("value", string.Format("{0},{1},{2},{3}",
                                                        barcodes[i].Rectangle.X, barcodes[i].Rectangle.Y,
                                                        barcodes[i].Rectangle.Width, barcodes[i].Rectangle.Height));
                    xmlNode.SetAttribute("priority", "low");

                    xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                    xmlNode.SetAttribute("name", prefix + "BARCODE" + index + "_PAGE");
                    xmlNode.SetAttribute("value", barcodes[i].PageIndex.ToString());
                    xmlNode.SetAttribute("priority", "low");

                    xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                    xmlNode.SetAttribute("name", prefix + "BARCODE" + index + "_DIR");
                    xmlNode.SetAttribute("value", barcodes[i].Direction.ToString());
                    xmlNode.SetAttribute("priority", "low");

                    // Each split field becomes its own key, named after the field. Only fields
                    // listed in LowMetaFields get priority low; the others carry no priority
                    // attribute.
                    if (!String.IsNullOrEmpty(m_clipOptions.BarcodeDelimiter))
                    {

                        BarcodeValueSplitter splitter = 
                                         new BarcodeValueSplitter(m_clipOptions.BarcodeDelimiter, m_clipOptions.BarcodeFieldDelimiter);

                        Dictionary<string, string> results = splitter.Split(value);
                        if (results.Count > 0)
                        {
                            foreach (var item in results)
                            {
                                xmlNode = (XmlElement)meta.AppendChild(doc.CreateElement("key"));
                                xmlNode.SetAttribute("name", item.Key);
                                xmlNode.SetAttribute("value", item.Value);    
                                bool lowMeta = lowMetaFields.Contains( item.Key, StringComparer.CurrentCultureIgnoreCase);
                                if(lowMeta)
                                {
                                    xmlNode.SetAttribute("priority", "low");
                                }
                                
                            }

                        }
                    }
                }
            }

            // Replaces the extension of baseFileName, so 'x_0003.tif' gives 'x_0003.xml' in the
            // same folder.
            doc.Save(Path.Combine( Path.GetDirectoryName(baseFileName),
                     Path.GetFileNameWithoutExtension(baseFileName))+ ".xml");
        }

      
    }
}
