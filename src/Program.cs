/*
 * Entry point: configures log4net from the application configuration, builds the options from the
 * arguments and runs one barcode split.
 */
using System;

namespace Belveza.Imaging.Barcode
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            BarcodeSplitOptions options = BarcodeSplitOptions.FromArgs(args);
            new DocumentProcessorClient(options).SplitByBarcode();
        }
    }
}
