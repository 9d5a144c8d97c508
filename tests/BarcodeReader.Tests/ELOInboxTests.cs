/*
 * Points ReadFromELOPostbox at a temporary folder through the ELO_POSTBOX variable, then checks
 * which entries become results and which side files are written.
 */
using System;
using System.IO;
using System.Linq;
using Belveza.Imaging.Barcode;
using Xunit;

namespace BarcodeSplitterTests
{
    public class ELOInboxTests
    {
        [Fact]
        public void ReadsTheImageEntriesAndGivesEachItsOwnBarcode()
        {
            using (Scans s = new Scans())
            {
                s.Tif("1.tif", "A111");
                s.Tif("2.tif");
                File.WriteAllText(s.Path("3.txt"), "not an image");
                s.Pages("4.pdf", "B222");
                Environment.SetEnvironmentVariable("ELO_POSTBOX", s.Dir);
                BarcodeReader reader = new BarcodeReader { ELOProgID = "ELO.professional", AppendPagesMode = AppendPagesMode.WriteToKeywording };

                BarcodeResultCollection results = reader.ReadFromELOPostbox();

                // The text file gives no result but still takes line id 2, so the ids follow
                // folder position: 0, 1, 3.
                Assert.Equal(new[] { 0, 1, 3 }, results.Select(r => r.PostboxLineId));
                Assert.Equal(new[] { "1.tif", "2.tif", "4.pdf" }, results.Select(r => Path.GetFileName(r.FileName)));
                Assert.Equal("SHORTDESC=A111", File.ReadAllText(s.Path("1.ESW")).Trim());
                // A page without a barcode still gets a side file, with "---" as its SHORTDESC.
                Assert.Equal("SHORTDESC=---", File.ReadAllText(s.Path("2.ESW")).Trim());
                Assert.Equal("SHORTDESC=B222", File.ReadAllText(s.Path("4.ESW")).Trim());
                Assert.False(File.Exists(s.Path("3.ESW")));
            }
        }
    }
}
