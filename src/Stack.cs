/*
 * Groups StackFile entries under one shared name. StackBuilder creates one per distinct name and
 * adds to Files, and ToString returns Name so bound list controls display it.
 */
using System;
using System.Collections.Generic;

namespace Belveza.Imaging.Barcode
{
    public class Stack
    {
        private string m_name = null;        
        private DateTime? m_lastFileDate = null;
        /// <summary>
        /// Starts non-null so StackBuilder can add files without creating the collection first.
        /// </summary>
        private StackFileCollection m_files = new StackFileCollection();

        public StackFileCollection Files
        {
            get { return m_files; }
            set { m_files = value; }
        }

        public DateTime? LastFileDate
        {
            get { return m_lastFileDate; }
            set { m_lastFileDate = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public void Refresh()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
