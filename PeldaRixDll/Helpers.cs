using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using PeldaRix;

namespace PeldaRixDll
{
    /// <summary>Writes to the program's log (the same sink as TORDARIX_Utility.Log).</summary>
    public static class Log
    {
        public static void Write(string message)
        {
            TORDARIX_Utility.Log(message);
        }
    }

    public static class PeldaRixVersion
    {
        /// <summary>The build of this library.</summary>
        public static string PlotVersionLong { get { return typeof(PeldaRixVersion).Assembly.GetName().Version.ToString(); } }
    }

    public static class FX64Serialization
    {
        /// <summary>Reads an object from an XML file; throws when the file is missing or not of that type.</summary>
        public static T readXML<T>(string path)
        {
            using (FileStream stream = System.IO.File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void writeXML<T>(T obj, string path)
        {
            using (FileStream stream = System.IO.File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }
    }

    public static class FX64GetFiles
    {
        /// <summary>The full paths of the files in folder that match any of the ';'-separated patterns.</summary>
        public static ArrayList GetMultiFiles(string folder, string patterns, SearchOption option)
        {
            var files = new ArrayList();
            foreach (string pattern in patterns.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                files.AddRange(Directory.GetFiles(folder, pattern.Trim(), option).Select(Path.GetFullPath).ToArray());
            return files;
        }
    }

    public class FX64Path
    {
        /// <summary>
        /// The UNC form of a path. A path on a local disk stays itself (this machine maps no network
        /// drives); an invalid path throws.
        /// </summary>
        public string GetUNCPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("No path given.");
            Path.GetFullPath(path);
            return path;
        }
    }

    public static class FX64SimpleEncryption
    {
        /// <summary>
        /// Scrambles the printable characters of a message with a key. Applying it again with the
        /// same key gives the message back; the result stays printable, so it can be stored in XML.
        /// </summary>
        public static string EncryptMessage(string message, string key)
        {
            if (message == null) return null;
            int shift = (key ?? "").Sum(c => c);
            var result = new StringBuilder(message.Length);
            for (int i = 0; i < message.Length; i++)
            {
                char c = message[i];
                result.Append(c >= ' ' && c <= '~' ? (char)(' ' + ((shift + i - (c - ' ')) % 95 + 95) % 95) : c);
            }
            return result.ToString();
        }
    }

    public static class FileNamingFX
    {
        public static string GetFileNameWithOutExtension(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path));
        }
    }
}
