namespace Belveza.Imaging.DX
{
    public static class DevExpressTools
    {
        /// <summary>
        /// Pages of a PDF, frames of a TIFF or other image.
        /// </summary>
        public static int GetPageCount(string fileName)
        {
            using (DevExpressImageFileHandle h = new DevExpressImageFileHandle(fileName))
            {
                return h.GetPageCount();
            }
        }
    }
}
