/*
 * Holds the settings for a blank page action: input and output paths, whether to move files,
 * whether to overwrite, and a confidence value. They can be bound from XML elements and, through
 * the command line parser's interfaces, from arguments.
 */
using System.Xml.Serialization;
using Belveza.CommandLineParser;

namespace Belveza.Imaging.Barcode
{
    public class BlankPageActionOptions : ICmdLineOptions, ICmdLineInputOuputPath
    {
        /// <summary>
        /// Paths start as null and flags as false until they are set.
        /// </summary>
        private string m_inputPath = null;
        private string m_outputPath = null;
        private bool m_moveFiles = false;
        private string[] m_originalArgs = null;

        /// <summary>
        /// Implemented explicitly, so it is not a public member of the class and XmlSerializer
        /// leaves it out.
        /// </summary>
        string[] ICmdLineOptions.OriginalArgs
        {
            get
            {
                return this.m_originalArgs;
            }
            set
            {
                this.m_originalArgs = value;
            }
        }

        /// <summary>
        /// Delete input images with blank pages removed?
        /// </summary>
        [XmlElement("movefiles")]
        public bool MoveFiles
        {
            get
            {
                return this.m_moveFiles;
            }
            set
            {
                this.m_moveFiles = value;
            }
        }

        [XmlElement("inputpath")]
        public string InputPath
        {
            get { return m_inputPath; }
            set { m_inputPath = value; }
        }

        [XmlElement("outputpath")]
        public string OutputPath
        {
            get { return m_outputPath; }
            set { m_outputPath = value; }
        }

        /// <summary>
        /// Defaults to GlobalConstants.BLANK_PAGES_CONFIDENCE when neither XML nor the command line
        /// sets it.
        /// </summary>
        private double m_blankPagesConfidence = GlobalConstants.BLANK_PAGES_CONFIDENCE;

        [CmdLineInfo("confidence value for blank pages")]
        [XmlElement("blankpagesconfidence")]
        public double BlankPagesConfidence
        {
            get { return this.m_blankPagesConfidence; }
            set { this.m_blankPagesConfidence = value; }
        }

        bool m_overwrite = false;

        /// <summary>
        /// Overwrite output files
        /// </summary>
        [XmlElement("overwrite")]
        public bool Overwrite
        {
            get { return this.m_overwrite; }
            set { this.m_overwrite = value; }
        }

    }
}
