/*
 * Renders pages of source files and appends each one to a single multi-page output: a TIFF through
 * LibTiff.NET or a PDF through PDFsharp, chosen once in the constructor from the target's
 * extension. WritePage opens the source through DevExpressImageFileHandle and rasterises the
 * chosen page at GlobalConstants.RASTER_DEFAULT_DPI. It then turns the page, makes a 1-bit copy
 * when one is written or measured, and passes the bitmap to writeTiffPage or writePdfPage. From
 * construction until Dispose exactly one of m_tiff and m_pdf is set. Dispose closes the TIFF or
 * saves the PDF, so it must follow the last WritePage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Belveza.Imaging.Barcode;

namespace Belveza.Imaging.DX
{
    /// <summary>
    /// Writes pages into one output file, chosen by the target's extension: ".tif" gives a
    /// multi-page TIFF (LibTiff.NET), ".pdf" a PDF with one image page each (PDFsharp). The file
    /// is finished on Dispose.
    /// </summary>
    public class DevExpressImageWriter : IDisposable
    {
        /// <summary>
        /// Used only for the PDF, which is saved to this path in Dispose; the TIFF file is already
        /// created by Tiff.Open in the constructor.
        /// </summary>
        private readonly string m_targetFile;

        /// <summary>
        /// Set only for a ".tif" target; WritePage sends a page to writeTiffPage exactly when this
        /// is non-null, and to the PDF otherwise.
        /// </summary>
        private Tiff m_tiff = null;

        private PdfDocument m_pdf = null;

        public DevExpressImageWriter(string targetFile)
        {
            m_targetFile = targetFile;
            // The extension is lower-cased, so "scan.TIF" makes a TIFF, while ".tiff" or ".png"
            // reach the NotSupportedException.
            string ext = Path.GetExtension(targetFile).ToLower();
            if (ext == ".tif")
                m_tiff = Tiff.Open(targetFile, "w");
            else if (ext == ".pdf")
                m_pdf = new PdfDocument();
            else
                throw new NotSupportedException("Unsupported output format " + ext);
        }

        /// <summary>
        /// Percent of light pixels from which a page counts as blank.
        /// </summary>
        public double BlankPagesConfidence { get; set; } = GlobalConstants.BLANK_PAGES_CONFIDENCE;

        /// <summary>
        /// Off by default. When on, every page gets a 1-bit copy for measuring even if monochrome
        /// is false.
        /// </summary>
        public bool DetectBlankPages { get; set; }

        /// <summary>
        /// Appends page pageIndex (0-based) of fileName, turned by rotation degrees (0, 90, 180,
        /// 270) and, with monochrome, stored 1 bit per pixel. With DetectBlankPages a blank page is
        /// not written and BlankPageException is thrown.
        /// </summary>
        public void WritePage(string fileName, int pageIndex, int rotation, bool monochrome)
        {
            using (DevExpressImageFileHandle h = new DevExpressImageFileHandle(fileName))
            {
                h.SelectPage(pageIndex);
                using (BitmapHandle bh = h.GetPageImage(GlobalConstants.RASTER_DEFAULT_DPI))
                {
                    Bitmap page = bh.Bitmap;
                    // Brings any angle into 0..359: -90 % 360 is -90, plus 360 gives 270; 450
                    // gives 90. An angle that is not a multiple of 90, such as 45, matches no case
                    // and leaves the page unturned.
                    switch (((rotation % 360) + 360) % 360)
                    {
                        case 90: page.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                        case 180: page.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                        case 270: page.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                    }

                    // With DetectBlankPages alone the copy is only measured, and the page is still
                    // written in its own colours.
                    Bitmap mono = (monochrome || DetectBlankPages) ? ImageTools.ConvertToMonochrome(page) : null;
                    try
                    {
                        // The check runs before anything is written, so a blank page never reaches
                        // the output; the finally below still disposes the copy when the exception
                        // leaves.
                        if (DetectBlankPages && getLightPercent(mono) >= BlankPagesConfidence)
                            throw new BlankPageException(string.Format("Page {0} of {1} is blank", pageIndex, fileName));

                        Bitmap target = monochrome ? mono : page;
                        if (m_tiff != null) writeTiffPage(target);
                        else writePdfPage(target);
                    }
                    finally
                    {
                        if (mono != null) mono.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Percent of the set (light) pixels of a 1 bit per pixel image.
        /// </summary>
        private static double getLightPercent(Bitmap mono)
        {
            byte[] row = readRows(mono, PixelFormat.Format1bppIndexed, out int stride);
            long light = 0;
            for (int y = 0; y < mono.Height; y++)
                for (int x = 0; x < mono.Width; x++)
                    if ((row[y * stride + (x >> 3)] & (0x80 >> (x & 7))) != 0) light++;
            // Bits are read most significant first: pixel x = 10 lies in byte 1 under mask 0x80 >>
            // 2 = 0x20. A 100 x 100 page with 9,900 set bits gives 99.0, which is compared with
            // BlankPagesConfidence as a percent.
            return 100.0 * light / ((long)mono.Width * mono.Height);
        }

        private static byte[] readRows(Bitmap bmp, PixelFormat format, out int stride)
        {
            // LockBits with a given format converts from the bitmap's own format, so callers get
            // the layout they ask for; UnlockBits in finally releases the lock even when the copy
            // fails.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, format);
            try
            {
                stride = Math.Abs(data.Stride);
                byte[] bytes = new byte[stride * bmp.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }

        private void writeTiffPage(Bitmap page)
        {
            // Only a 1 bit per pixel bitmap is written bilevel; every other format is read back as
            // 24 bit RGB.
            bool bw = page.PixelFormat == PixelFormat.Format1bppIndexed;
            byte[] bytes = readRows(page, bw ? PixelFormat.Format1bppIndexed : PixelFormat.Format24bppRgb, out int stride);

            m_tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
            m_tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
            m_tiff.SetField(TiffTag.BITSPERSAMPLE, bw ? 1 : 8);
            m_tiff.SetField(TiffTag.SAMPLESPERPIXEL, bw ? 1 : 3);
            // MINISBLACK makes a 0 bit black and a 1 bit white, the same reading getLightPercent
            // uses when it counts set bits as light.
            m_tiff.SetField(TiffTag.PHOTOMETRIC, bw ? Photometric.MINISBLACK : Photometric.RGB);
            // CCITT Group 4 is defined only for bilevel data, so colour pages use LZW instead.
            m_tiff.SetField(TiffTag.COMPRESSION, bw ? Compression.CCITTFAX4 : Compression.LZW);
            m_tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            m_tiff.SetField(TiffTag.ROWSPERSTRIP, page.Height);
            m_tiff.SetField(TiffTag.XRESOLUTION, page.HorizontalResolution);
            m_tiff.SetField(TiffTag.YRESOLUTION, page.VerticalResolution);
            m_tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            m_tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);

            // Bytes of pixel data per row. A width of 10 gives 2 bytes bilevel or 30 in colour,
            // where the stride is 32. Only rowLength bytes are copied, which drops the padding.
            int rowLength = bw ? (page.Width + 7) / 8 : page.Width * 3;
            byte[] row = new byte[rowLength];
            for (int y = 0; y < page.Height; y++)
            {
                Buffer.BlockCopy(bytes, y * stride, row, 0, rowLength);
                // System.Drawing keeps 24 bit pixels as B, G, R; TIFF wants R, G, B.
                for (int x = 0; !bw && x < rowLength; x += 3)
                {
                    byte b = row[x];
                    row[x] = row[x + 2];
                    row[x + 2] = b;
                }
                m_tiff.WriteScanline(row, y);
            }
            // Ends this page's directory, so the next page's SetField calls start a new page;
            // every tag must be set before a page's first WriteScanline.
            m_tiff.WriteDirectory();
        }

        private void writePdfPage(Bitmap page)
        {
            PdfPage pdfPage = m_pdf.AddPage();
            // Points are pixels times 72 over dpi: 2480 pixels at 300 dpi give 595.2 points.
            pdfPage.Width = XUnit.FromPoint(page.Width * 72.0 / page.HorizontalResolution);
            pdfPage.Height = XUnit.FromPoint(page.Height * 72.0 / page.VerticalResolution);
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG keeps the pixels lossless; the stream is rewound so XImage reads it from the
                // start.
                page.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                using (XGraphics g = XGraphics.FromPdfPage(pdfPage))
                using (XImage image = XImage.FromStream(ms))
                {
                    g.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                }
            }
        }

        public void Dispose()
        {
            if (m_tiff != null)
            {
                m_tiff.Dispose();
                m_tiff = null;
            }
            if (m_pdf != null)
            {
                // A PDF without pages is never saved and leaves no file, while an empty TIFF
                // remains because it was created in the constructor.
                if (m_pdf.PageCount > 0) m_pdf.Save(m_targetFile);
                m_pdf.Dispose();
                // With both fields null, a second Dispose does nothing.
                m_pdf = null;
            }
        }
    }
}
