using System;
using System.Net;

namespace Belveza.Imaging.Barcode
{
    /// <summary>
    /// Represents a request for the license server 
    /// </summary>
    public class LicenseRequest
    {
        /// <summary>
        /// Sends the request to thelicense server URL
        /// </summary>
        /// <param name="licenseURL">URL to license server</param>
        /// <param name="barcodeCount">Number of barcodes</param>
        public void Send(string licenseURL, int barcodeCount)
        {
            String username = Environment.UserName;
            // Values are appended without URL encoding, so user or machine names with reserved
            // characters change the query.
            String requestURL = licenseURL + 
                                "?username=" + Environment.UserName +
                                "&barcodecount=" + barcodeCount.ToString() +
                                "&computername=" + Environment.MachineName +
                                "&time=" + Environment.TickCount.ToString();

            using (WebClient webC = new WebClient())
            {
                // The response body is discarded; only the call itself matters, and network errors
                // propagate to the caller.
                webC.DownloadData(requestURL);
            }
        }
    }
}
