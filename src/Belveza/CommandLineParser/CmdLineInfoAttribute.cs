using System;

namespace Belveza.CommandLineParser
{
    /// <summary>
    /// The help text of a command line option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CmdLineInfoAttribute : Attribute
    {
        public CmdLineInfoAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
