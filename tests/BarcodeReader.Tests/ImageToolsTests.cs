/*
 * Tests ImageTools.ClipPages with missing, existing and invalid inputs, and the brightness
 * threshold of ImageTools.ConvertToMonochrome. Each test works in its own temporary Scans folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Belveza.Imaging;
using Belveza.Imaging.Barcode;
using Belveza.Imaging.DX;
using Xunit;

namespace BarcodeSplitterTests
{
    public sealed class ImageToolsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, so every test gets,
        /// and removes, its own folder.
        /// </summary>
        private readonly Scans s = new Scans();

        public void Dispose()
        {
            s.Dispose();
        }

        [Fact]
        public void ClipPagesNamesEveryMissingInput()
        {
            string[] missing = { s.Path("x.tif"), s.Path("y.tif") };
            s.Tif("a.tif");

            // Both missing names are reported in input order, and the existing a.tif between them
            // is left out of the list.
            ImagingException ex = Assert.Throws<ImagingException>(() => ImageTools.ClipPages(new[] { missing[0], s.Path("a.tif"), missing[1] }, s.Path("out.tif"), false));

            Assert.Equal(ImagingExceptionCode.MissingInputFileForClipping, ex.Code);
            Assert.Equal(missing, ex.FileNames);
            Assert.False(File.Exists(s.Path("out.tif")));

            // An output that is already there stops the move, and the inputs are kept.
            File.WriteAllText(s.Path("out.tif"), "");
            Assert.ThrowsAny<IOException>(() => ImageTools.ClipPages(new[] { s.Path("a.tif") }, s.Path("out.tif"), true));
            Assert.True(File.Exists(s.Path("a.tif")));
        }

        [Fact]
        public void ClipPagesHandlesAnInvalidFileAsConfigured()
        {
            string good = s.Tif("good.tif");
            string small = s.Path("small.tif"), big = s.Path("big.tif");
            // Both files are zero-filled, so neither is a readable TIFF. By size, the 100-byte
            // file falls within FileReplaceTolerance and the 9000-byte file beyond it.
            File.WriteAllBytes(small, new byte[100]);
            File.WriteAllBytes(big, new byte[9000]);

            // With the default InvalidFileHandling, an invalid input throws InvalidTIFF and names
            // only that file.
            ImagingException ex = Assert.Throws<ImagingException>(() => ImageTools.ClipPages(new ClipPagesOptions(new[] { good, small }, s.Path("out.tif"), false)));
            Assert.Equal(ImagingExceptionCode.InvalidTIFF, ex.Code);
            Assert.Equal(new[] { small }, ex.FileNames);

            // A file within FileReplaceTolerance is left out.
            ClipPagesOptions options = new ClipPagesOptions(new[] { good, small }, s.Path("out.tif"), false) { InvalidFileHandling = InvalidFileHandling.ReplaceWithErrorPage };
            ImageTools.ClipPages(options);
            Assert.Equal(ImageOperationResult.InvalidFilesFound, options.Result);
            Assert.Equal(new[] { small }, options.InvalidFileNames.Cast<string>());
            // Only good.tif's single page is written.
            Assert.Equal(1, DevExpressTools.GetPageCount(s.Path("out.tif")));
            Assert.Equal(s.Path("out.tif"), ImageTools.LastOutputFileName);

            // With every input left out nothing is written.
            options = new ClipPagesOptions(new[] { small }, s.Path("none.tif"), false) { InvalidFileHandling = InvalidFileHandling.ReplaceWithErrorPage };
            ImageTools.ClipPages(options);
            Assert.Equal(ImageOperationResult.InvalidFilesFound, options.Result);
            Assert.False(File.Exists(s.Path("none.tif")));

            // A larger one becomes the notice page, which libgdiplus can't write as a 1-bit TIFF.
            options = new ClipPagesOptions(new[] { big }, s.Path("notice.tif"), false) { InvalidFileHandling = InvalidFileHandling.ReplaceWithErrorPage };
            Exception notWritten = Record.Exception(() => ImageTools.ClipPages(options));
            // The flags are checked even when the write threw, so ClipPages must set them before
            // it writes.
            Assert.True(notWritten == null || notWritten is NotImplementedException);
            Assert.Equal(ImageOperationResult.InvalidFilesFound | ImageOperationResult.ErrorPagesInserted, options.Result);
        }

        [Fact]
        public void ConvertToMonochromeKeepsOnlyPixelsBrighterThanHalf()
        {
            using (Bitmap bmp = new Bitmap(3, 1, PixelFormat.Format32bppPArgb))
            {
                bmp.SetResolution(300, 300);
                bmp.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
                // Grey 129 is just above the midpoint 127.5 of 0..255 and turns white (brightness
                // 1), while grey 127 and pure red turn black (brightness 0).
                bmp.SetPixel(1, 0, Color.FromArgb(129, 129, 129));
                bmp.SetPixel(2, 0, Color.FromArgb(127, 127, 127));
                using (Bitmap bw = ImageTools.ConvertToMonochrome(bmp))
                {
                    Assert.Equal(PixelFormat.Format1bppIndexed, bw.PixelFormat);
                    Assert.Equal(new[] { 0f, 1f, 0f }, Enumerable.Range(0, 3).Select(x => bw.GetPixel(x, 0).GetBrightness()));
                }
            }
        }
    }
}
