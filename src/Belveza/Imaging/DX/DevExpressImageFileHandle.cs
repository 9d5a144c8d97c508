using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace Belveza.Imaging.DX
{
    /// <summary>
    /// Reads the pages of a PDF (rendered through PDFium by Docnet.Core) or the frames of a TIFF or
    /// other image (System.Drawing).
    /// </summary>
    public class DevExpressImageFileHandle : IDisposable
    {
        private readonly string m_fileName;

        private Image m_image = null;

        private int m_pageIndex = 0;

        public DevExpressImageFileHandle(string fileName)
        {
            m_fileName = fileName;
            if (string.Compare(Path.GetExtension(fileName), ".pdf", true) != 0) m_image = Image.FromFile(fileName);
        }

        public int GetPageCount()
        {
            if (m_image != null) return m_image.GetFrameCount(FrameDimension.Page);
            using (IDocReader doc = DocLib.Instance.GetDocReader(m_fileName, new PageDimensions(1.0)))
            {
                return doc.GetPageCount();
            }
        }

        /// <summary>
        /// pageIndex is 0-based.
        /// </summary>
        public void SelectPage(int pageIndex)
        {
            m_pageIndex = pageIndex;
        }

        /// <summary>
        /// A PDF page is rendered at dpi on white; an image frame is returned as stored (a file
        /// that stores no resolution is taken at dpi). The bitmap is 32 bit PArgb with its
        /// resolution set, the form ImageTools.ConvertToMonochrome takes as it is.
        /// </summary>
        public BitmapHandle GetPageImage(float dpi)
        {
            byte[] bgra;
            int width, height;
            float dpiX = dpi, dpiY = dpi;
            if (m_image != null)
            {
                m_image.SelectActiveFrame(FrameDimension.Page, m_pageIndex);
                if (m_image.HorizontalResolution > 0 && m_image.VerticalResolution > 0)
                {
                    dpiX = m_image.HorizontalResolution;
                    dpiY = m_image.VerticalResolution;
                }
                using (Bitmap frame = new Bitmap(m_image))
                {
                    width = frame.Width;
                    height = frame.Height;
                    bgra = new byte[width * height * 4];
                    copyRows(frame, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb, bgra);
                }
            }
            else
            {
                using (IDocReader doc = DocLib.Instance.GetDocReader(m_fileName, new PageDimensions(dpi / 72.0)))
                using (IPageReader page = doc.GetPageReader(m_pageIndex))
                {
                    width = page.GetPageWidth();
                    height = page.GetPageHeight();
                    bgra = page.GetImage(new NaiveTransparencyRemover(255, 255, 255));
                }
            }

            // Filled through LockBits, not Graphics: libgdiplus crashes rotating a PArgb bitmap
            // that a Graphics has drawn on.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            copyRows(bmp, ImageLockMode.WriteOnly, bmp.PixelFormat, bgra);
            bmp.SetResolution(dpiX, dpiY);
            return new BitmapHandle(bmp);
        }

        /// <summary>
        /// Copies the rows of a 32 bit bitmap out of it (ReadOnly) or into it (WriteOnly).
        /// </summary>
        private static void copyRows(Bitmap bmp, ImageLockMode mode, PixelFormat format, byte[] bgra)
        {
            int rowLength = bmp.Width * 4;
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), mode, format);
            for (int y = 0; y < bmp.Height; y++)
            {
                if (mode == ImageLockMode.ReadOnly)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bgra, y * rowLength, rowLength);
                else
                    Marshal.Copy(bgra, y * rowLength, data.Scan0 + y * data.Stride, rowLength);
            }
            bmp.UnlockBits(data);
        }

        public void Dispose()
        {
            if (m_image != null)
            {
                m_image.Dispose();
                m_image = null;
            }
        }
    }
}
