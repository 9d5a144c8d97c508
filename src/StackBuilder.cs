/*
 * Scans one directory, without subdirectories, for .pdf and .tif files that match a regex. It
 * groups them into Stack objects by the first capture group and stores the second group as each
 * file's page index. Names differing only in case share a stack. The returned stacks have no
 * guaranteed order, and files keep directory-listing order; StackFileCollection.GetSortedList
 * orders them by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Belveza.Imaging.Barcode
{
    /// <summary>
    /// Searches for stacks in a directory based on a regular expression 
    /// </summary>
    public class StackBuilder
    {
        private string m_inputDir = null;
        private Regex m_stackRegEx = null;

        /// <summary>
        /// Default pattern: group 1 is "doc" followed by twenty digits, and group 2 is three digits
        /// after an underscore.
        /// </summary>
        public StackBuilder(string inputDir) :
            this( inputDir, @"(doc[0-9]{20})_([0-9]{3})" )
        {            
        }
        public StackBuilder(string inputDir, string stackRegEx)
        {
            m_inputDir = inputDir;
            m_stackRegEx = new Regex(stackRegEx);
        }

        public Stack[] GetStacks()
        {
            Dictionary<string, Stack> stacks = new Dictionary<string, Stack>(StringComparer.CurrentCultureIgnoreCase);

            foreach (string fileName in Directory.GetFiles(m_inputDir))
            {
                string ext = Path.GetExtension(fileName);

                    // The extension test is case-sensitive, so ".TIF" or ".PDF" files are skipped.
                    if (ext == ".pdf" || ext == ".tif")
                    {
                        // The regex is matched against the full path and is unanchored, so a match
                        // may come from a directory segment.
                        Match m = m_stackRegEx.Match(fileName);

                        if (m.Success)
                        {
                            string stackName = m.Groups[1].Value;
                            string pageIndex = m.Groups[2].Value;
                            Stack stack = null;

                            if (stacks.ContainsKey(stackName))
                            {
                                stack = stacks[stackName];
                            }
                            else
                            {
                                stack = new Stack() { Name = stackName };
                                stacks.Add(stackName, stack);
                            }

                            StackFile stackFile = new StackFile() { FileName = fileName };

                            // An empty group 2, as with a custom pattern that lacks it, leaves
                            // PageIndex null.
                            if (!String.IsNullOrEmpty(pageIndex))
                            {
                                // Leading zeros parse away, e.g. "007" gives 7 and "000"
                                // gives 0.
                                stackFile.PageIndex = Convert.ToInt32(pageIndex);
                            }

                            stack.Files.Add(stackFile);
                        }                                               
                    }                
            }



            return stacks.Values.ToArray();
        }
    }
}
