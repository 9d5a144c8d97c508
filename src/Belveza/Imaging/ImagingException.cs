using System;

namespace Belveza.Imaging
{
    public enum ImagingExceptionCode
    {
        MissingInputFileForClipping = 1,
        InvalidTIFF = 2
    }

    /// <summary>
    /// Raised by the imaging functions; carries the failing method, a code and the files concerned.
    /// </summary>
    public class ImagingException : Exception
    {
        public ImagingException(Exception innerException, string message, string method, ImagingExceptionCode code, string[] fileNames)
            : base(message, innerException)
        {
            Method = method;
            Code = code;
            FileNames = fileNames;
        }

        public string Method { get; private set; }

        public ImagingExceptionCode Code { get; private set; }

        public string[] FileNames { get; private set; }
    }
}
