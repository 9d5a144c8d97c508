/*
 * Splits a barcode text into named fields. Either the parts alternate between key and value, or
 * each part holds a key, a field delimiter and a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Belveza.Imaging.Barcode
{
    /// <summary>
    /// Splits Barcode value into delimter separated fields
    /// </summary>
    public class BarcodeValueSplitter
    {
        private string m_delimiter = null;

        private string m_fieldDelimiter = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="delimiter"></param>
       
        public BarcodeValueSplitter(string delimiter="#", string fieldDelimiter = null)
        {
            m_delimiter = delimiter;
            m_fieldDelimiter = fieldDelimiter;
            // A null or empty delimiter throws ArgumentNullException, with the message passed as
            // its parameter name.
            if (String.IsNullOrEmpty(m_delimiter)) throw new ArgumentNullException("Delimiter value has not been specified");
        }


        public Dictionary<string, string> Split(string value)
        {
            // Keys compare case-insensitively, and a repeated key keeps its last value. Null or
            // empty input gives an empty dictionary.
            Dictionary<string, string> ret = new Dictionary<string, string> (StringComparer.CurrentCultureIgnoreCase);
            if (!String.IsNullOrEmpty(value))
            {
                string[] parts = value.Split(new string[] { m_delimiter }, StringSplitOptions.None);
                int i = 0;
                while (i < parts.Length)
                {
                    string key = parts[i];

                    // Example with '#' and '=': 'A=1#B=2' gives A=1 and B=2. Parts without '=' or
                    // with an empty side are skipped.
                    if (!String.IsNullOrEmpty(m_fieldDelimiter))
                    {
                        if (key.Contains(m_fieldDelimiter))
                        {
                            string[] keyAndValue = key.Split(new string[] { m_fieldDelimiter }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (keyAndValue.Length == 2)
                            {
                                ret[keyAndValue[0]] = keyAndValue[1];
                            }
                        }
                        i++;
                    }
                    else
                    {
                        // Example with '#': 'A#1#B#2' gives A=1 and B=2. A trailing key without a
                        // value is dropped, as is an empty key.
                        if ((i + 1) < parts.Length)
                        {
                            string fieldValue = parts[i + 1];
                            if (!String.IsNullOrEmpty(key))
                            {
                                ret[key] = fieldValue;
                            }
                        }
                        i += 2;
                    }
                }
            }

            return ret;
        }
    }
}
