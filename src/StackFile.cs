/*
 * Records one file of a stack: its path and an optional page index, which stays null when none was
 * parsed; ToString returns the path.
 */
namespace Belveza.Imaging.Barcode
{
    public class StackFile
    {
        private string m_fileName = null;
        private int? m_pageIndex = null;

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public int? PageIndex
        {
            get { return m_pageIndex; }
            set { m_pageIndex = value; }
        }

        public override string ToString()
        {
            return m_fileName;
        }
    }
}
