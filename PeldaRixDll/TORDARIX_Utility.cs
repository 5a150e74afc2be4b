using System;
using System.Collections.Generic;
using System.IO;

namespace PeldaRix
{
    /// <summary>
    /// The program's shared helpers: settings files, language, logs.
    /// </summary>
    public static class TORDARIX_Utility
    {
        /// <summary>The folder of the program: every library and Config/ lie beside PeldaRix.exe.</summary>
        internal static string ProgramFolder => Path.GetDirectoryName(typeof(TORDARIX_Utility).Assembly.Location);

        /// <summary>"Deutsch" or "English", from [Misc] Language of Config/TORDARIX.ini.</summary>
        public static string Language =>
            getConfigKey("Misc", "Language", Path.Combine(ProgramFolder, "Config", "TORDARIX.ini"), "English");

        /// <summary>
        /// Reads the value of key in section of an INI file; the default when the file, the section
        /// or the key is missing. Section and key names are compared without regard to case.
        /// </summary>
        public static string getConfigKey(string section, string key, string iniPath, string defaultValue)
        {
            if (!File.Exists(iniPath)) return defaultValue;
            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
            }
            return defaultValue;
        }
    }
}
