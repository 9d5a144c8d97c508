using System;
using Belveza.Imaging.Barcode;

namespace ELOInbox
{
    /// <summary>
    /// Does an ELO script's part: reads the barcodes of the ELO inbox and exports the barcoded
    /// files with their XML results.
    /// Usage: ELOInbox.exe exportDir [AppendPagesMode, e.g. WriteToKeywording or QueryBarcode]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            BarcodeReader reader = new BarcodeReader(new BarcodeSplitOptions());
            reader.ELOProgID = "ELO.professional";
            if (args.Length > 1) reader.AppendPagesMode = (AppendPagesMode)Enum.Parse(typeof(AppendPagesMode), args[1], true);

            foreach (BarcodeResult result in reader.ReadFromELOPostbox())
            {
                Console.WriteLine("{0}\tline {1}\t{2}", result.FileName, result.PostboxLineId, string.Join(", ", result.Barcodes));
            }
            Console.WriteLine("{0} files exported to {1}", reader.ExportFiles(args[0], false, true), args[0]);
        }
    }
}
