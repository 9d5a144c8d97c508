using System;

namespace Belveza.Imaging.DX
{
    /// <summary>
    /// Thrown by DevExpressImageWriter.WritePage for a page it found blank and did not write.
    /// </summary>
    public class BlankPageException : Exception
    {
        public BlankPageException(string message) : base(message)
        {
        }
    }
}
