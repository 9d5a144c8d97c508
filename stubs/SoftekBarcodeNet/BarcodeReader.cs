// Stand-in for Softek's commercial barcode SDK (SoftekBarcodeNet), which can't be had here: only
// the members SoftekBarcodeEngine calls, with the decoding handed to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using ZXing;

namespace SoftekBarcodeNet
{
    /// <summary>
    /// Scans an image file or bitmap; each scan replaces the results of the last one, which are
    /// read back 1-based through the GetBarString* members.
    /// </summary>
    public class BarcodeReader : IDisposable
    {
        private readonly List<BarcodeFormat> m_formats = new List<BarcodeFormat>();

        private readonly List<Result> m_results = new List<Result>();

        private readonly List<int> m_pages = new List<int>();

        public BarcodeReader(string dllDirectory)
        {
        }

        public string LicenseKey { get; set; }

        public bool MultipleRead { get; set; }

        public bool ReadQRCode { get; set; }

        /// <summary>
        /// Reads a profile: one &lt;symbology&gt; element per ZXing format name to read, and
        /// &lt;multipleread&gt; true or false.
        /// </summary>
        public void LoadXMLSettings(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            m_formats.Clear();
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("symbology"))
            {
                m_formats.Add((BarcodeFormat)Enum.Parse(typeof(BarcodeFormat), node.InnerText.Trim(), true));
            }
            XmlNode multipleRead = doc.DocumentElement.SelectSingleNode("multipleread");
            if (multipleRead != null) MultipleRead = bool.Parse(multipleRead.InnerText.Trim());
        }

        /// <summary>
        /// Scans every frame of the image; pages are 1-based. Returns the number of barcodes.
        /// </summary>
        public int ScanBarCode(string imageFile)
        {
            clear();
            using (Image image = Image.FromFile(imageFile))
            {
                int frameCount = image.GetFrameCount(FrameDimension.Page);
                for (int i = 0; i < frameCount; i++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, i);
                    using (Bitmap frame = new Bitmap(image))
                    {
                        scan(frame, i + 1);
                    }
                }
            }
            return m_results.Count;
        }

        public int ScanBarCodeFromBitmap(Bitmap bitmap)
        {
            clear();
            scan(bitmap, 1);
            return m_results.Count;
        }

        public string GetBarString(int index)
        {
            return m_results[index - 1].Text;
        }

        /// <summary>
        /// The bounds of the barcode's result points.
        /// </summary>
        public Rectangle GetBarStringRect(int index)
        {
            ResultPoint[] points = m_results[index - 1].ResultPoints;
            if (points == null || points.Length == 0) return Rectangle.Empty;
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (ResultPoint p in points)
            {
                left = Math.Min(left, p.X);
                top = Math.Min(top, p.Y);
                right = Math.Max(right, p.X);
                bottom = Math.Max(bottom, p.Y);
            }
            return Rectangle.FromLTRB((int)left, (int)top, (int)right, (int)bottom);
        }

        public int GetBarStringPage(int index)
        {
            return m_pages[index - 1];
        }

        /// <summary>
        /// 1, 2, 4 or 8 for a barcode read at 0, 90, 180 or 270 degrees.
        /// </summary>
        public int GetBarStringDirection(int index)
        {
            object orientation;
            IDictionary<ResultMetadataType, object> meta = m_results[index - 1].ResultMetadata;
            if (meta == null || !meta.TryGetValue(ResultMetadataType.ORIENTATION, out orientation)) return 1;
            return 1 << ((((int)orientation % 360) + 360) % 360 / 90);
        }

        /// <summary>
        /// The ZXing format name without '_', e.g. CODE128 or QRCODE.
        /// </summary>
        public string GetBarStringType(int index)
        {
            return m_results[index - 1].BarcodeFormat.ToString().Replace("_", "");
        }

        public void Dispose()
        {
            clear();
        }

        private void clear()
        {
            m_results.Clear();
            m_pages.Clear();
        }

        private void scan(Bitmap bitmap, int page)
        {
            List<BarcodeFormat> formats = new List<BarcodeFormat>(m_formats);
            if (ReadQRCode && !formats.Contains(BarcodeFormat.QR_CODE)) formats.Add(BarcodeFormat.QR_CODE);

            ZXing.BarcodeReader reader = new ZXing.BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = formats;

            Result[] found = MultipleRead ? reader.DecodeMultiple(bitmap) : new[] { reader.Decode(bitmap) };
            if (found == null) return;
            foreach (Result r in found)
            {
                if (r == null) continue;
                m_results.Add(r);
                m_pages.Add(page);
            }
        }
    }
}
