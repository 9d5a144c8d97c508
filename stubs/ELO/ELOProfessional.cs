// Stand-in for the ELO client's automation server (a host program that can't be had here). Its
// inbox is the files of the folder named by the environment variable ELO_POSTBOX, sorted by name;
// the .ESW keyword files it writes beside them belong to their entries and are not lines.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ELO
{
    [ProgId("ELO.professional")]
    public class ELOProfessional
    {
        public string ActivePostFile { get; private set; }

        public string ObjShort { get; set; }

        /// <summary>
        /// Makes inbox line postboxLine active and returns 1, or -6 past the last line.
        /// </summary>
        public int PrepareObjectEx(int objectId, int postboxLine, int mode)
        {
            string[] lines = Directory.GetFiles(Environment.GetEnvironmentVariable("ELO_POSTBOX"))
                .Where(f => string.Compare(Path.GetExtension(f), ".ESW", true) != 0)
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray();
            if (postboxLine >= lines.Length) return -6;
            ActivePostFile = lines[postboxLine];
            return 1;
        }

        /// <summary>
        /// With an empty name, writes the active entry's short name into its .ESW file.
        /// </summary>
        public void AddPostboxFile(string fileName)
        {
            File.WriteAllText(Path.ChangeExtension(ActivePostFile, ".ESW"), "SHORTDESC=" + ObjShort + "\r\n");
        }

        public void UnselectAllPostBoxLines()
        {
            Console.WriteLine("ELO: no inbox line selected");
        }

        public void UpdatePostboxEx(int mode, int postboxLine)
        {
            Console.WriteLine("ELO: inbox line {0} selected", postboxLine);
        }
    }
}
