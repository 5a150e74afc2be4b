// Stand-in for the maker's licence component FX64Lic. It keeps the licence check in force: no
// licence ever validates, so the program runs as its trial. The licence file is a plain XML file.
using System;
using System.IO;
using System.Xml.Serialization;

namespace FX64Lic
{
    public class FX64Lic
    {
        /// <summary>For XmlSerializer.</summary>
        public FX64Lic()
        {
        }

        public FX64Lic(int module, int version, string language)
        {
            Module = module;
            Version = version;
            Language = language;
            Created = DateTime.Now;
        }

        public int Module { get; set; }
        public int Version { get; set; }
        public string Language { get; set; }
        public DateTime Created { get; set; }

        /// <summary>Throws when the file is missing or unreadable.</summary>
        public static FX64Lic LoadFromFile(string path)
        {
            using (FileStream stream = System.IO.File.OpenRead(path))
                return (FX64Lic)new XmlSerializer(typeof(FX64Lic)).Deserialize(stream);
        }

        public static void SaveLicenceToFile(FX64Lic lic, string path)
        {
            using (FileStream stream = System.IO.File.Create(path))
                new XmlSerializer(typeof(FX64Lic)).Serialize(stream, lic);
        }

        /// <summary>No full licence can be validated here: always false, with the reason.</summary>
        public bool ValidateFullLicence(int module, int version, out string message)
        {
            message = "No valid licence for module " + module + ", version " + version + " is installed: the program runs as a trial.";
            return false;
        }
    }
}
