namespace Belveza.CommandLineParser
{
    /// <summary>
    /// Options read from the command line by ReadArgs.
    /// </summary>
    public interface ICmdLineOptions
    {
        /// <summary>
        /// The arguments as they were given.
        /// </summary>
        string[] OriginalArgs { get; set; }
    }

    public interface ICmdLineInputOuputPath
    {
        string InputPath { get; set; }

        string OutputPath { get; set; }
    }
}
