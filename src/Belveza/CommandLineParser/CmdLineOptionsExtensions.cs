using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Belveza.CommandLineParser
{
    public static class CmdLineOptionsExtensions
    {
        /// <summary>
        /// Keeps args in OriginalArgs and sets each public writable property that an argument
        /// names: "-name=value", the name matched ignoring case; a bare "-name" sets a bool to
        /// true; a List&lt;string&gt; gets one item per occurrence. An unknown name or a value that
        /// does not convert throws an ArgumentException naming the argument.
        /// </summary>
        public static void ReadArgs(this ICmdLineOptions options, string[] args)
        {
            options.OriginalArgs = args;
            foreach (string arg in args)
            {
                string name = arg.TrimStart('-');
                string value = null;
                int pos = name.IndexOf('=');
                if (pos >= 0)
                {
                    value = name.Substring(pos + 1);
                    name = name.Substring(0, pos);
                }

                PropertyInfo pi = options.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (!arg.StartsWith("-") || pi == null || !pi.CanWrite)
                    throw new ArgumentException("Unknown command line option " + arg, arg);

                try
                {
                    if (pi.PropertyType == typeof(List<string>))
                    {
                        if (value == null) throw new FormatException();
                        IList list = (IList)pi.GetValue(options, null);
                        if (list == null) pi.SetValue(options, list = new List<string>(), null);
                        list.Add(value);
                    }
                    else
                    {
                        Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                        if (value == null && type != typeof(bool)) throw new FormatException();
                        object converted;
                        if (value == null) converted = true;
                        else if (type.IsEnum) converted = Enum.Parse(type, value, true);
                        else converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                        pi.SetValue(options, converted, null);
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                {
                    throw new ArgumentException("Invalid value for command line option " + arg, arg, ex);
                }
            }
        }
    }
}
