/*
 * Runs Program.Main end to end on scans written into a temporary folder, then inspects the
 * documents and metadata XML in the "out" folder. Several tests instead call BarcodeSplitter
 * directly for previews and metadata files. The helpers build the argument list, read a key's
 * value attribute, and count pages. Some tests share process state: DDI environment variables,
 * which are cleared again in finally, and the options Singleton.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Belveza.Imaging.Barcode;
using Belveza.Imaging.BarcodeLegacy;
using Belveza.Imaging.DX;
using Xunit;
using static Belveza.Imaging.Barcode.BarcodeSplitter;

namespace BarcodeSplitterTests
{
    public sealed class SplitJobTests : IDisposable
    {
        private readonly Scans s = new Scans();

        private readonly string outDir;

        public SplitJobTests()
        {
            // The output folder lies inside the scan folder, which Dispose removes with everything
            // in it.
            outDir = s.Path("out");
        }

        public void Dispose()
        {
            s.Dispose();
        }

        private void split(params string[] args)
        {
            // Input, output and -wait=0 come first, followed by each test's own arguments.
            Program.Main(new[] { "-inputpath=" + s.Dir, "-outputpath=" + outDir, "-wait=0" }.Concat(args).ToArray());
        }

        private string value(string xmlFile, string key)
        {
            return (string)Scans.Key(Path.Combine(outDir, xmlFile), key).Attribute("value");
        }

        private int pages(string file)
        {
            return DevExpressTools.GetPageCount(Path.Combine(outDir, file));
        }

        [Fact]
        public void SplitsAFolderOfScansAtEachBarcode()
        {
            s.Tif("a.tif", "X");
            s.Tif("b.tif");
            s.Tif("c.tif", "Y");
            s.Tif("d.tif");

            // a(X) starts a document and b joins it, then c(Y) starts one and d joins it.
            split("-silent", "-writemetafiles", "-deletefiles");

            string[] tifs = Scans.Names(outDir, "*.tif");
            Assert.Equal(2, tifs.Length);
            // Output names are the barcode, fourteen digits and a four-digit counter, so sorting
            // by name gives X then Y.
            Assert.Matches(@"^X_\d{14}_0000\.tif$", tifs[0]);
            Assert.Matches(@"^Y_\d{14}_0001\.tif$", tifs[1]);
            foreach (string tif in tifs)
            {
                Assert.Equal(2, pages(tif));
                string xml = Path.ChangeExtension(tif, ".xml");
                Assert.Equal(tif.Substring(0, 1), value(xml, "BARCODE1"));
                Assert.Equal("2", value(xml, "PAGECOUNT"));
            }
            // -deletefiles removes every scan from the input folder.
            Assert.Empty(Directory.GetFiles(s.Dir));
        }

        [Fact]
        public void PdfScansAreReadFromTheirRenderedPagesAndGiveAPdf()
        {
            s.Pages("a.pdf", "P1");
            s.Pages("b.pdf", (string)null);

            split("-silent");

            string pdf = Assert.Single(Scans.Names(outDir, "*.*"));
            Assert.Matches(@"^P1_\d{14}_0000\.pdf$", pdf);
            // PDF input gives a PDF document, with the barcode-less b.pdf as its second page.
            Assert.Equal(2, pages(pdf));
        }

        [Fact]
        public void MultipageSplitsAFileAtItsBarcodePagesAndMovesOneWithoutBarcode()
        {
            s.Pages("l.tif", null, "L2", null);
            s.Pages("m.tif", "M1", null, "M3");
            s.Pages("n.tif", null, null);

            // With -multipage each page counts. l holds none, L2, none; m holds M1, none, M3; n
            // holds none, none.
            split("-silent", "-multipage");

            string[] tifs = Scans.Names(outDir, "*.tif");
            Assert.Equal(4, tifs.Length);
            Assert.StartsWith("L2_", tifs[0]);
            Assert.Equal(2, pages(tifs[0]));
            Assert.StartsWith("M1_", tifs[1]);
            Assert.Equal(2, pages(tifs[1]));
            Assert.StartsWith("M3_", tifs[2]);
            Assert.Equal(1, pages(tifs[2]));
            // The page before L2 stays in front of it, as a document of its own.
            Assert.StartsWith("NoBarcode_", tifs[3]);
            Assert.Equal(1, pages(tifs[3]));
            // n.tif has no barcode at all and is moved whole into the input's NoBarcode folder.
            Assert.True(File.Exists(Path.Combine(s.Dir, "NoBarcode", "n.tif")));
        }

        [Fact]
        public void ADamagedScanMovesToAStampedDamagedFolder()
        {
            // Six bytes that do not load as a scan.
            File.WriteAllBytes(s.Path("x.tif"), new byte[] { 73, 73, 42, 0, 1, 2 });

            split("-silent");

            string moved = Assert.Single(Directory.GetFiles(Path.Combine(s.Dir, "Damaged"), "x.tif", SearchOption.AllDirectories));
            // The file lands in Damaged under a folder of fourteen digits.
            Assert.Matches(@"^\d{14}$", Path.GetFileName(Path.GetDirectoryName(moved)));
        }

        [Fact]
        public void AFixedPageCountCutsDocumentsAndFlagsTheirErrors()
        {
            s.Tif("a.tif", "A");
            s.Tif("b.tif");
            s.Tif("c.tif");
            s.Tif("d.tif");
            s.Tif("e.tif", "E");
            s.Tif("f.tif", "F");
            s.Tif("g.tif", "G");

            // DocMinPageCount alone fixes the maximum too; without -silent only sound documents are written.
            split("-docminpagecount=2", "-writemetafiles");
            string tif = Assert.Single(Scans.Names(outDir, "*.tif"));
            Assert.StartsWith("A_", tif);
            Assert.Equal(2, pages(tif));
            Assert.Single(Scans.Names(outDir, "*.xml"));
            Directory.Delete(outDir, true);

            split("-docminpagecount=2", "-docmaxpagecount=2", "-writemetafiles", "-silent");
            // The names end in a four-digit counter and ".xml", so sorting by the last eight
            // characters gives writing order. That order is A+b OK, c+d NoBarcode, E+F
            // MultipleBarcodes and G alone PageCountError.
            string[] codes = Scans.Names(outDir, "*.xml").OrderBy(x => x.Substring(x.Length - 8)).Select(x => value(x, "RESULTCODE")).ToArray();
            Assert.Equal(new[] { "OK", "NoBarcode", "MultipleBarcodes", "PageCountError" }, codes);
        }

        [Fact]
        public async Task VariableSplitStartsADocumentAtEachNewBarcode()
        {
            BarcodeResultCollection coll = new BarcodeResultCollection();
            // Seven pages with barcodes null, null, A, null, a, B, null.
            foreach (string code in new[] { null, null, "A", null, "a", "B", null })
            {
                BarcodeResult r = new BarcodeResult { FileName = "p" + coll.Count };
                if (code != null) r.Barcodes.Add(new Barcode { Text = code });
                coll.Add(r);
            }

            BarcodeSplitPreviewResult[] docs = new BarcodeSplitter(new BarcodeSplitOptions()).PreviewDocuments(coll);
            // By default "a" equals A ignoring case and continues the document: [null, null], [A,
            // null, a], [B, null].
            Assert.Equal(new[] { 2, 3, 2 }, docs.Select(d => d.Pages.Count));
            Assert.Equal(new[] { "NoBarcode", "OK", "OK" }, docs.Select(d => d.ResultCode.ToString()));

            docs = new BarcodeSplitter(new BarcodeSplitOptions { SplitSameBarcodes = true }).PreviewDocuments(coll);
            // SplitSameBarcodes starts a document at every code, so "a" gets one of its own: 2, 2,
            // 1, 2.
            Assert.Equal(new[] { 2, 2, 1, 2 }, docs.Select(d => d.Pages.Count));

            // A minimum of 0, copied to the unset maximum, sets no fixed page count.
            Task<BarcodeSplitPreviewResult[]> preview = Task.Run(() => new BarcodeSplitter(new BarcodeSplitOptions { DocMinPageCount = 0 }).PreviewDocuments(coll));
            // The preview must finish within ten seconds; a fixed count of 0 would never fill a
            // document.
            Assert.Same(preview, await Task.WhenAny(preview, Task.Delay(10000)));
            Assert.Equal(new[] { 2, 3, 2 }, (await preview).Select(d => d.Pages.Count));
        }

        [Fact]
        public void RemoveBlankPagesDropsBlankPagesButNeverADocumentsFirst()
        {
            // A colon in the folder's name is no page suffix.
            Directory.CreateDirectory(s.Path("scans:1"));
            // 0 and 1 are blank, a has X, b is blank and c has no barcode.
            s.BlankTif("scans:1/0.tif");
            s.BlankTif("scans:1/1.tif");
            s.Tif("scans:1/a.tif", "X");
            s.BlankTif("scans:1/b.tif");
            s.Tif("scans:1/c.tif");

            Program.Main(new[] { "-inputpath=" + s.Path("scans:1"), "-outputpath=" + outDir, "-wait=0", "-silent", "-removeblankpages", "-blankpagesbackupdir=Blank", "-writemetafiles" });

            string[] tifs = Scans.Names(outDir, "*.tif");
            Assert.StartsWith("NoBarcode_", tifs[0]);
            // 0.tif stays as the first page of the barcode-less document, while 1.tif is dropped.
            Assert.Equal(1, pages(tifs[0]));
            Assert.StartsWith("X_", tifs[1]);
            Assert.Equal(2, pages(tifs[1]));
            // X's document keeps a and c, and it counts the dropped b.
            Assert.Equal("1", value(Path.ChangeExtension(tifs[1], ".xml"), "BLANKPAGECOUNT"));
            // The dropped pages are kept, by name, in the backup folder under the output.
            Assert.Equal(new[] { "1.tif", "b.tif" }, Scans.Names(Path.Combine(outDir, "Blank"), "*"));
        }

        [Fact]
        public void AutoRotateTurnsAnUpsideDownPage()
        {
            s.Tif("a.tif", RotateFlipType.Rotate180FlipNone, "R");
            s.Tif("b.tif");

            split("-silent", "-autorotate", "-writemetafiles");

            string tif = Assert.Single(Scans.Names(outDir, "*.tif"));
            // The metadata keeps the direction the code was read in on the upside-down input.
            Assert.Equal("ForwardInverted", value(Path.ChangeExtension(tif, ".xml"), "BARCODE1_DIR"));
            BarcodeResult reread = new BarcodeReader().ReadBarcodes(new[] { Path.Combine(outDir, tif) })[0];
            // Reading the output again finds the code upright, so the page was turned.
            Assert.Equal(BarcodeReadDirection.Horizontal, Assert.Single(reread.Barcodes).Direction);
        }

        [Fact]
        public void ArchiveFilesMovesTheScansIntoTheArchive()
        {
            s.Tif("a.tif", "X");
            s.Tif("b.tif");
            split("-silent", "-archivefiles");
            string[] archived = Directory.GetFiles(Path.Combine(outDir, "Archive"), "*.tif", SearchOption.AllDirectories);
            Assert.Equal(new[] { "a.tif", "b.tif" }, archived.Select(Path.GetFileName).OrderBy(n => n));
            // Archived scans go into a folder of fourteen digits under Archive.
            Assert.Matches(@"^\d{14}$", Path.GetFileName(Path.GetDirectoryName(archived[0])));
            Assert.Empty(Directory.GetFiles(s.Dir));

            // Multipage archives into the folder itself: a name already there gets a counter.
            File.WriteAllText(Path.Combine(outDir, "Archive", "a.tif"), "archived before");
            s.Tif("a.tif", "X");
            split("-silent", "-archivefiles", "-multipage");
            Assert.Equal("archived before", File.ReadAllText(Path.Combine(outDir, "Archive", "a.tif")));
            // The older a.tif is kept, and the new one gets the counter suffix "_0001".
            Assert.True(File.Exists(Path.Combine(outDir, "Archive", "a_0001.tif")));
        }

        [Fact]
        public void Es8MetadataReplacesEveryTokenAndAppendsTheOtherKeys()
        {
            BarcodeSplitPreviewResult doc = new BarcodeSplitPreviewResult { Barcode = new Barcode { Text = "4711" } };
            // MetaKeyIndex 2 and the leading 4 of MetaOtherKeys each name a key section one
            // higher.
            BarcodeSplitOptions options = new BarcodeSplitOptions { MetaFileFormat = "es8", MetaKeyName = "NR", MetaKeyIndex = 2, DocType = "Invoice", MetaOtherKeys = "4¶DEPT¶Sales" };

            new BarcodeSplitter(options).WriteBarcodeInfoFile(s.Path("doc.tif"), doc, DateTime.Now);
            // The ES8 file name appends ".es8" to the whole document name.
            string es8 = File.ReadAllText(s.Path("doc.tif.es8"));
            Assert.DoesNotContain("#", es8);
            Assert.Contains("MASKNAME=Invoice\r\n", es8);
            // The key at index 2 lands in [KEY3] with the barcode as its text.
            Assert.Contains("[KEY3]\r\nKEYKEY=NR\r\nKEYTEXT=4711", es8);
            // The other key, at index 4, comes last as [KEY5].
            Assert.EndsWith("\r\n[KEY5]\r\nKEYKEY=DEPT\r\nKEYTEXT=Sales", es8);

            new BarcodeSplitter(new BarcodeSplitOptions { MetaFileFormat = "ES8" }).WriteBarcodeInfoFile(s.Path("doc.tif"), doc, DateTime.Now);
            es8 = File.ReadAllText(s.Path("doc.tif.es8"));
            Assert.DoesNotContain("#", es8);
            // The format name is matched regardless of case. Without a key name no key sections
            // are written, and the barcode goes into SHORTDESC.
            Assert.DoesNotContain("[KEY", es8);
            Assert.Contains("SHORTDESC=4711", es8);

            // A document without barcode, written in silent mode, gets an empty key value.
            new BarcodeSplitter(options).WriteBarcodeInfoFile(s.Path("none.tif"), new BarcodeSplitPreviewResult(), DateTime.Now);
            Assert.Contains("SHORTDESC=\r\n", File.ReadAllText(s.Path("none.tif.es8")));
        }

        [Fact]
        public void BarcodeDelimitersSplitTheValueIntoKeys()
        {
            BarcodeSplitPreviewResult doc = new BarcodeSplitPreviewResult { Barcode = new Barcode { Text = "NR=4711;DEPT=Sales" } };
            BarcodeSplitOptions options = new BarcodeSplitOptions { BarcodeDelimiter = ";", BarcodeFieldDelimiter = "=", LowMetaFields = "dept" };

            // XML metadata replaces the extension, giving doc.xml, unlike the appended ".es8".
            new BarcodeSplitter(options).WriteBarcodeInfoFile(s.Path("doc.tif"), doc, DateTime.Now, "a.tif");

            // Splitting "NR=4711;DEPT=Sales" gives keys NR and DEPT.
            Assert.Equal("4711", (string)Scans.Key(s.Path("doc.xml"), "NR").Attribute("value"));
            Assert.Null(Scans.Key(s.Path("doc.xml"), "NR").Attribute("priority"));
            // LowMetaFields "dept" matches DEPT regardless of case and marks it low; NR gets no
            // priority attribute.
            Assert.Equal("low", (string)Scans.Key(s.Path("doc.xml"), "DEPT").Attribute("priority"));
        }

        [Fact]
        public void GroupRegexOrdersTheGroupsPagesByPageIndex()
        {
            s.Tif("g_10.tif");
            s.Tif("g_2.tif", "G");

            // Both files fall into group "g". Their PageIndex values order them as numbers, so 2
            // comes before 10, where text order would put "10" first.
            split("-silent", "-groups", "-groupregex=^(?<GroupId>[a-z]+)_(?<PageIndex>[0-9]+)");

            string tif = Assert.Single(Scans.Names(outDir, "*.tif"));
            Assert.StartsWith("G_", tif);
            // The barcode page, ordered first, opens the group's single two-page document.
            Assert.Equal(2, pages(tif));
        }

        [Fact]
        public void DdiVariablesSetPathsLogFileAndSilentMode()
        {
            Environment.SetEnvironmentVariable("DDI.ImportDir.Path", s.Dir);
            Environment.SetEnvironmentVariable("DDI.LogDir", "/logs");
            Environment.SetEnvironmentVariable("DDI.ImportDir.Alias", "Inbox");
            try
            {
                BarcodeSplitOptions options = BarcodeSplitOptions.FromArgs(new string[0]);
                Assert.Equal(s.Dir, options.InputPath);
                // With no arguments, the import folder serves as both input and output, and the
                // log name adds the alias.
                Assert.Equal(s.Dir, options.OutputPath);
                Assert.Equal(Path.Combine("/logs", "BarcodeReader-Inbox.log"), options.LogFileName);
                Assert.True(options.Silent && options.DeleteFiles && options.IgnoreArchiveFlag);

                options = BarcodeSplitOptions.FromArgs(new[] { "-inputpath=/in", "-outputpath=/out", "-logfilename=/x.log" });
                Assert.Equal(new[] { "/in", "/out", "/x.log" }, new[] { options.InputPath, options.OutputPath, options.LogFileName });
                Assert.True(options.Silent);
                // Explicit arguments replace the paths and the log file. Silent stays on, but
                // DeleteFiles is then off.
                Assert.False(options.DeleteFiles);
            }
            finally
            {
                // The variables are cleared so that later FromArgs calls in the same process are
                // not affected.
                Environment.SetEnvironmentVariable("DDI.ImportDir.Path", null);
                Environment.SetEnvironmentVariable("DDI.LogDir", null);
                Environment.SetEnvironmentVariable("DDI.ImportDir.Alias", null);
            }
        }
    }
}
