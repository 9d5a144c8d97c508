using System;
using System.Threading;

namespace Belveza.Imaging.Barcode
{
    /// <summary>
    /// Threading timer for the license server
    /// </summary>
    public class LicenseServerTimer: IDisposable
    {
        private Timer m_innerTimer = null;

        /// <summary>
        /// Starts the timer and initializes everything
        /// </summary>
        public void Start()
        {
            // Created without due time or period, so the callback is never scheduled by this call.
            m_innerTimer = new Timer(timerCallback);            
        }

        protected void timerCallback(Object target)
        {            
        }

        public void Dispose()
        {
            if (m_innerTimer != null)
            {
                m_innerTimer.Dispose();
                m_innerTimer = null;
            }
        }
    }
}
