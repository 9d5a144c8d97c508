/*
 * Tests BarcodeSplitOptions and BlankPageActionOptions: parsing of "-name=value" arguments, JSON
 * copies, the link between minimum and maximum page count, and how input files are found. Each
 * test builds its own options. Only the folder test touches the disk, through a Scans folder.
 */
using System;
using System.IO;
using System.Linq;
using Belveza.CommandLineParser;
using Belveza.Imaging.Barcode;
using Xunit;

namespace BarcodeSplitterTests
{
    public class OptionsTests
    {
        [Fact]
        public void ReadArgsSetsEachKindOfOption()
        {
            // "-InputPath" is matched like the lower-case options. A bare flag means true,
            // "=false" clears it, and the repeated -inputfile collects both values in order.
            string[] args = { "-InputPath=/in", "-silent", "-deletefiles=false", "-wait=5", "-blankpagesconfidence=98.5", "-renderdpi=300", "-docmaxpagecount=4", "-outputformat=pdf", "-inputfile=a.tif", "-inputfile=b.tif", "-metafileformat=es8" };

            BarcodeSplitOptions o = BarcodeSplitOptions.FromArgs(args);

            Assert.Equal("/in", o.InputPath);
            Assert.True(o.Silent);
            Assert.False(o.DeleteFiles);
            Assert.Equal(5, o.Wait);
            Assert.Equal(98.5, o.BlankPagesConfidence);
            Assert.Equal(300f, o.RenderDPI);
            Assert.Equal(4, o.DocMaxPageCount);
            Assert.Equal(OutputFormat.PDF, o.OutputFormat);
            Assert.Equal(new[] { "a.tif", "b.tif" }, o.InputFile);
            Assert.Equal("es8", o.MetaFileFormat);
            // The parsed options keep the very array they were built from.
            Assert.Same(args, ((ICmdLineOptions)o).OriginalArgs);

            // An unknown option and a number that does not parse are both rejected, with the
            // offending argument in the message; "-wait" without a value is also refused.
            Assert.Contains("-nosuchoption=1", Assert.Throws<ArgumentException>(() => BarcodeSplitOptions.FromArgs(new[] { "-nosuchoption=1" })).Message);
            Assert.Contains("-wait=soon", Assert.Throws<ArgumentException>(() => BarcodeSplitOptions.FromArgs(new[] { "-wait=soon" })).Message);
            Assert.Throws<ArgumentException>(() => BarcodeSplitOptions.FromArgs(new[] { "-wait" }));

            BlankPageActionOptions blank = new BlankPageActionOptions();
            // BlankPageActionOptions reads the same syntax, with "-movefiles" as a bare flag.
            blank.ReadArgs(new[] { "-inputpath=/in", "-outputpath=/out", "-movefiles", "-blankpagesconfidence=90" });
            Assert.Equal(new[] { "/in", "/out" }, new[] { blank.InputPath, blank.OutputPath });
            Assert.True(blank.MoveFiles);
            Assert.Equal(90, blank.BlankPagesConfidence);
        }

        [Fact]
        public void JsonCopiesKeepTheValues()
        {
            // RenderDPI is set to null so that the JSON round trip must also carry an empty value.
            BarcodeSplitOptions o = new BarcodeSplitOptions { InputPath = "/in", BarcodeRegEx = "^A", DocMinPageCount = 2, DocMaxPageCount = 5, OutputFormat = OutputFormat.PDF, RenderDPI = null };
            o.InputFile.Add("a.tif");
            string json = o.ToJson();

            // Serialising the parsed copy must give the same text, so no value is lost or
            // reformatted.
            Assert.Equal(json, BarcodeSplitOptions.FromJson(json).ToJson());
            Assert.Equal(json, o.Clone().ToJson());
            BarcodeSplitOptions moved = o.CloneWithInputPath("/other");
            Assert.Equal("/other", moved.InputPath);
            Assert.Equal("/in", o.InputPath);
            Assert.Equal(5, moved.DocMaxPageCount);
            // CloneWithInputPath also makes its copy the Singleton, while the original keeps
            // "/in".
            Assert.Same(moved, BarcodeSplitOptions.Singleton);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            o.ToFile(file);
            Assert.Equal(json, BarcodeSplitOptions.FromJson(File.ReadAllText(file)).ToJson());
            File.Delete(file);
        }

        [Fact]
        public void DocMinPageCountSetsTheMaximumOnlyWhileItIsUnset()
        {
            BarcodeSplitOptions o = new BarcodeSplitOptions { DocMinPageCount = 2 };
            // Setting the minimum to 2 copies it into the still unset maximum.
            Assert.Equal(2, o.DocMaxPageCount);
            o.DocMinPageCount = 3;
            // Once the maximum is set, a later minimum of 3 leaves it at 2.
            Assert.Equal(2, o.DocMaxPageCount);
        }

        [Fact]
        public void InputFilesAreScansInNameOrderWithoutSideFiles()
        {
            using (Scans s = new Scans())
            {
                // Covers case (a.PDF), the ".tiff" spelling, a non-scan (d.jpg), and scans with a
                // side file of the same base name: e.xml, f.json.err and g.json.
                foreach (string name in new[] { "c.tif", "a.PDF", "b.tiff", "d.jpg", "e.tif", "e.xml", "f.pdf", "f.json.err", "g.tif", "g.json" })
                    File.WriteAllText(s.Path(name), "");
                BarcodeSplitOptions o = new BarcodeSplitOptions { InputPath = s.Dir };

                // Only the three scans without side files remain, sorted by name; d.jpg, e.tif,
                // f.pdf and g.tif are left out.
                Assert.Equal(new[] { "a.PDF", "b.tiff", "c.tif" }, o.GetInputFiles().Select(Path.GetFileName));
                // A relative name resolves under InputPath, and true makes the folder exist.
                Assert.Equal(s.Path("Archive"), o.CompletePath("Archive", true));
                Assert.True(Directory.Exists(s.Path("Archive")));
                Assert.Equal("/abs", o.CompletePath("/abs"));

                o.InputFile.Add("z.png");
                // Once InputFile has entries, they are returned as given, with no folder scan and
                // no extension filter.
                Assert.Equal(new[] { "z.png" }, o.GetInputFiles());
            }
        }
    }
}
