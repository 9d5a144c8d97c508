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
            if (!isPdf) m_image = Image.FromFile(fileName);
        }

        private bool isPdf
        {
            get { return string.Compare(Path.GetExtension(m_fileName), ".pdf", true) == 0; }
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
        /// A PDF page is rendered at dpi on white; an image frame is returned as stored.
        /// </summary>
        public BitmapHandle GetPageImage(float dpi)
        {
            if (m_image != null)
            {
                m_image.SelectActiveFrame(FrameDimension.Page, m_pageIndex);
                Bitmap frame = new Bitmap(m_image);
                // A file that stores no resolution is taken at dpi.
                bool stored = m_image.HorizontalResolution > 0 && m_image.VerticalResolution > 0;
                frame.SetResolution(stored ? m_image.HorizontalResolution : dpi, stored ? m_image.VerticalResolution : dpi);
                return new BitmapHandle(frame);
            }

            using (IDocReader doc = DocLib.Instance.GetDocReader(m_fileName, new PageDimensions(dpi / 72.0)))
            using (IPageReader page = doc.GetPageReader(m_pageIndex))
            {
                int width = page.GetPageWidth();
                int height = page.GetPageHeight();
                byte[] bgra = page.GetImage(new NaiveTransparencyRemover(255, 255, 255));
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bgra, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
                }
                bmp.UnlockBits(data);
                bmp.SetResolution(dpi, dpi);
                return new BitmapHandle(bmp);
            }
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
