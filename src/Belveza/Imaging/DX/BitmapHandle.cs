using System;
using System.Drawing;

namespace Belveza.Imaging.DX
{
    /// <summary>
    /// Owns a page bitmap; disposing the handle disposes the bitmap.
    /// </summary>
    public class BitmapHandle : IDisposable
    {
        public BitmapHandle(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public void Dispose()
        {
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
        }
    }
}
