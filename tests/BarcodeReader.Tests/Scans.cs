using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Belveza.Imaging.DX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BarcodeSplitterTests
{
    /// <summary>
    /// A temp folder of test scans: pages drawn with ZXing.Net's BarcodeWriter, multi-page TIFFs
    /// and PDFs written by the project's own DevExpressImageWriter.
    /// </summary>
    public sealed class Scans : IDisposable
    {
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bcs-" + Guid.NewGuid().ToString("N"));

        public Scans()
        {
            Directory.CreateDirectory(Dir);
        }

        public string Path(string name)
        {
            return System.IO.Path.Combine(Dir, name);
        }

        /// <summary>
        /// A white page with a black bar and the given codes from the top: Code 128, or a QR code
        /// for a text starting with "QR:".
        /// </summary>
        public static Bitmap Page(params string[] codes)
        {
            Bitmap bmp = new Bitmap(600, 800);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 50, 600, 400, 40);
                for (int i = 0; i < codes.Length; i++)
                {
                    bool qr = codes[i].StartsWith("QR:");
                    var writer = new ZXing.BarcodeWriter
                    {
                        Format = qr ? ZXing.BarcodeFormat.QR_CODE : ZXing.BarcodeFormat.CODE_128,
                        Options = new ZXing.Common.EncodingOptions { Width = qr ? 160 : 400, Height = qr ? 160 : 120, Margin = 10 }
                    };
                    using (Bitmap code = writer.Write(qr ? codes[i].Substring(3) : codes[i])) g.DrawImage(code, 50, 50 + 220 * i);
                }
            }
            return bmp;
        }

        public string Tif(string name, params string[] codes)
        {
            return Tif(name, RotateFlipType.RotateNoneFlipNone, codes);
        }

        /// <summary>
        /// A page of those codes, turned as given (a scan fed in sideways or upside down).
        /// </summary>
        public string Tif(string name, RotateFlipType turn, params string[] codes)
        {
            using (Bitmap bmp = Page(codes))
            {
                bmp.RotateFlip(turn);
                bmp.Save(Path(name), ImageFormat.Tiff);
            }
            return Path(name);
        }

        public string BlankTif(string name)
        {
            using (Bitmap bmp = new Bitmap(600, 800))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                bmp.Save(Path(name), ImageFormat.Tiff);
            }
            return Path(name);
        }

        /// <summary>
        /// A .tif or .pdf of one page per code (null: a page without barcode).
        /// </summary>
        public string Pages(string name, params string[] codes)
        {
            string part = System.IO.Path.Combine(Directory.CreateDirectory(Path("parts")).FullName, "page.tif");
            using (DevExpressImageWriter writer = new DevExpressImageWriter(Path(name)))
            {
                foreach (string code in codes)
                {
                    using (Bitmap bmp = code == null ? Page() : Page(code)) bmp.Save(part, ImageFormat.Tiff);
                    writer.WritePage(part, 0, 0, false);
                }
            }
            Directory.Delete(Path("parts"), true);
            return Path(name);
        }

        public static string[] Names(string dir, string pattern, SearchOption option = SearchOption.TopDirectoryOnly)
        {
            return Directory.GetFiles(dir, pattern, option).Select(System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The metadata key of that name in an XML file written by the splitter, or null.
        /// </summary>
        public static XElement Key(string xmlFile, string name)
        {
            return XDocument.Load(xmlFile).Descendants("key").FirstOrDefault(k => (string)k.Attribute("name") == name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
