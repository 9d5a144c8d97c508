/*
 * Reads barcodes from TIFF and PDF scans made by Scans and checks what the results carry: text,
 * type, 1-based page, position and direction. Further tests cover filtering by pattern and type,
 * progress reports, clipping and exporting. Each test works in its own temporary folder, which
 * xUnit removes through Dispose. Some tests use BarcodeReader alone; the exporting tests depend on
 * reading first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Belveza.Imaging.Barcode;
using Belveza.Imaging.BarcodecodeLib.Engines;
using Belveza.Imaging.BarcodeLegacy;
using Xunit;

namespace BarcodeSplitterTests
{
    public sealed class ReadBarcodesTests : IDisposable
    {
        private readonly Scans s = new Scans();

        public void Dispose()
        {
            s.Dispose();
        }

        [Fact]
        public void ReadsTheCodesOfImagesAndPdfPages()
        {
            // The "QR:" prefix makes the second code a QR code whose text is QRTEXT; the first is
            // CODE128.
            string tif = s.Tif("a.tif", "C128", "QR:QRTEXT");
            // The null leaves page 1 without a barcode, so PDF2 sits on page 2.
            string pdf = s.Pages("b.pdf", null, "PDF2");

            // File names are given as one text split at CRLF or LF; the blank lines at the end
            // give no results.
            BarcodeResultCollection results = new BarcodeReader().ReadBarcodes(tif + "\r\n" + pdf + "\n\n");

            Assert.Equal(new[] { tif, pdf }, results.Select(r => r.FileName));
            Dictionary<string, Barcode> codes = results[0].Barcodes.ToDictionary(b => b.Text);
            Assert.Equal("CODE128", codes["C128"].Type);
            Assert.Equal("QRCODE", codes["QRTEXT"].Type);
            // Page numbers are 1-based: the single TIFF page reports 1 and the second PDF page
            // reports 2.
            Assert.Equal(1, codes["C128"].PageIndex);
            Assert.Equal(BarcodeReadDirection.Horizontal, codes["C128"].Direction);
            // The ranges only locate each code roughly on the rendered page.
            Assert.InRange(codes["C128"].Rectangle.X, 50, 450);
            Assert.InRange(codes["QRTEXT"].Rectangle.Y, 270, 430);
            Barcode onPage2 = Assert.Single(results[1].Barcodes);
            Assert.Equal("PDF2", onPage2.Text);
            Assert.Equal(2, onPage2.PageIndex);

            // A bitmap read after a PDF gives its own codes, not the PDF's.
            using (SoftekBarcodeEngine engine = new SoftekBarcodeEngine("Default", null))
            using (Bitmap page = Scans.Page("BMP"))
            {
                engine.ReadFromFile(pdf);
                // ReadFromBitmap returns the count found, and GetBarcodeString is 1-based.
                Assert.Equal(1, engine.ReadFromBitmap(page));
                Assert.Equal("BMP", engine.GetBarcodeString(1));
            }
        }

        [Fact]
        public void RegExAndTypeFilterTheCodes()
        {
            string tif = s.Tif("a.tif", "INV-1", "QR:OTHER");

            // The pattern text holds several expressions split at line breaks, with a blank one
            // among them; INV-1 matches the second, and OTHER, matching none, moves to
            // OtherBarcodes.
            BarcodeResult result = new BarcodeReader { BarcodeRegEx = "^XYZ\r\n\n^INV-[0-9]+$" }.ReadBarcodes(new[] { tif })[0];
            Assert.Equal("INV-1", Assert.Single(result.Barcodes).Text);
            Assert.Equal("OTHER", Assert.Single(result.OtherBarcodes).Text);

            // A type list does more than sort: codes of other types disappear, so OtherBarcodes
            // stays empty.
            result = new BarcodeReader { BarcodeType = "QRCODE,DATAMATRIX" }.ReadBarcodes(new[] { tif })[0];
            Assert.Equal("OTHER", Assert.Single(result.Barcodes).Text);
            Assert.Empty(result.OtherBarcodes);
        }

        [Fact]
        public void ReportsProgressAndReadsWithTheDefaultProfileWhenNoneIsNamed()
        {
            List<string> progress = new List<string>();
            // An empty ProfileName falls back to the default profile.
            BarcodeReader reader = new BarcodeReader { ProfileName = "", ProgressHandler = (sender, i, n) => progress.Add(i + "/" + n) };

            BarcodeResultCollection results = reader.ReadBarcodes(new[] { s.Tif("a.tif", "A"), s.Tif("b.tif", "B") });

            Assert.Equal(new[] { "A", "B" }, results.Select(r => Assert.Single(r.Barcodes).Text));
            // Progress is reported before and after each file: 0/2 and 1/2 for the first, then 1/2
            // and 2/2 for the second.
            Assert.Equal(new[] { "0/2", "1/2", "1/2", "2/2" }, progress);
        }

        [Fact]
        public void ClipFilesLeavesABatchWhereEveryPageHasItsBarcode()
        {
            BarcodeReader reader = new BarcodeReader(new BarcodeSplitOptions());
            // Clipping before any read fails with exactly Exception.
            Assert.Throws<Exception>(() => reader.ClipFilesLast());

            string[] files = { s.Tif("a.tif", "A"), s.Tif("b.tif", "B") };
            BarcodeResultCollection results = reader.ReadBarcodes(files);
            reader.ClipFilesLast();

            Assert.Equal(files, results.Select(r => r.FileName));
            // With a barcode on every file, clipping keeps every name and every file.
            Assert.True(files.All(File.Exists));
        }

        [Fact]
        public void ExportCopiesOrMovesBarcodedFilesWithTheirResults()
        {
            string export = Directory.CreateDirectory(s.Path("export")).FullName;
            BarcodeReader reader = new BarcodeReader();
            // Exporting before any read fails the same way.
            Assert.Throws<Exception>(() => reader.ExportFiles(export, false, true));
            BarcodeResultCollection results = reader.ReadBarcodes(new[] { s.Tif("scan_1.tif", "A1"), s.Tif("scan_2.tif") });

            // Only scan_1, which has a barcode, is exported. The copy is named after its barcode,
            // "A1_scan1", without the underscore of "scan_1", and the XML beside it names the new
            // path.
            Assert.Equal(1, reader.ExportFiles(export, false, true));
            Assert.Equal(new[] { "A1_scan1.tif", "A1_scan1.xml" }, Scans.Names(export, "*"));
            Assert.Equal(Path.Combine(export, "A1_scan1.tif"), XDocument.Load(Path.Combine(export, "A1_scan1.xml")).Root.Element("filename").Value);
            Assert.True(File.Exists(s.Path("scan_1.tif")));

            // With the arguments swapped, the file is moved under its own name, and the result
            // follows it.
            Assert.Equal(1, reader.ExportFiles(export, true, false));
            Assert.False(File.Exists(s.Path("scan_1.tif")));
            Assert.True(File.Exists(Path.Combine(export, "scan_1.tif")));
            Assert.Equal(Path.Combine(export, "scan_1.tif"), results[0].FileName);

            reader.ReadBarcodes(new[] { s.Tif("c.tif", "../up") });
            // A barcode holding "../" makes the export throw, and no "up" file appears in the
            // folder above export.
            Assert.Throws<Exception>(() => reader.ExportFiles(export, false, true));
            Assert.Empty(Directory.GetFiles(s.Dir, "up*"));

            reader.ReadBarcodes(new[] { s.Tif("side.tif", RotateFlipType.Rotate90FlipNone, "SIDE-1") });
            // A page turned 90 degrees is read and exported with the direction Vertical.
            Assert.Equal(1, reader.ExportFiles(export, false, true));
            using (FileStream fs = File.OpenRead(Path.Combine(export, "SIDE-1_side.xml")))
                Assert.Equal(BarcodeReadDirection.Vertical, Assert.Single(((BarcodeResult)new XmlSerializer(typeof(BarcodeResult)).Deserialize(fs)).Barcodes).Direction);
        }

        [Fact]
        public void ListsTheProfilesAndEngines()
        {
            Assert.Contains("Default", new BarcodeReader().GetProfileNames());
            Assert.Contains(typeof(SoftekBarcodeEngine), BarcodeEngine.GetBarcodeEngines());
        }
    }
}
