using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeldaRixDll;

namespace PeldaRix
{
    /// <summary>
    /// The program's shared helpers: settings files, language, logs, licence state and Vault logins.
    /// </summary>
    public static class TORDARIX_Utility
    {
        private static readonly object logLock = new object();
        private static string logFile;

        /// <summary>The folder of the program: every library and Config/ lie beside PeldaRix.exe.</summary>
        internal static string ProgramFolder { get { return Path.GetDirectoryName(typeof(TORDARIX_Utility).Assembly.Location); } }

        /// <summary>"Deutsch" or "English", from [Misc] Language of Config/TORDARIX.ini.</summary>
        public static string Language
        {
            get
            {
                return getConfigKey("Misc", "Language", Path.Combine(ProgramFolder, "Config", "TORDARIX.ini"), "English");
            }
        }

        /// <summary>True while no full licence validated: the program runs as its trial.</summary>
        public static bool bIsTrial { get; set; } = true;

        public static string LicencePath { get { return Path.Combine(ProgramFolder, "PeldaRix.lic"); } }

        public static FX64VaultLoginList VaultLoginList { get; set; } = new FX64VaultLoginList();

        /// <summary>Starts a new log file for this run in Log/ beside the program.</summary>
        public static void NextLog()
        {
            lock (logLock)
            {
                string folder = Path.Combine(ProgramFolder, "Log");
                Directory.CreateDirectory(folder);
                logFile = Path.Combine(folder, "PeldaRix_Client_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".txt");
            }
        }

        /// <summary>Writes one line to this run's log; a log that can't be written is skipped.</summary>
        public static void Log(string message)
        {
            lock (logLock)
            {
                try
                {
                    if (logFile == null) NextLog();
                    System.IO.File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Reads the value of key in section of an INI file; the default when the file, the section
        /// or the key is missing. Section and key names are compared without regard to case.
        /// </summary>
        public static string getConfigKey(string section, string key, string iniPath, string defaultValue)
        {
            if (!System.IO.File.Exists(iniPath)) return defaultValue;
            string currentSection = null;
            foreach (string rawLine in System.IO.File.ReadAllLines(iniPath))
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

        /// <summary>
        /// True when the path lies in an ignored folder: an entry that is a full path contains it, or
        /// one of its folders is named like an entry. A null list ignores nothing.
        /// </summary>
        public static bool PathContainsIgnoredFolder(string path, List<string> ignoreList)
        {
            if (ignoreList == null || string.IsNullOrEmpty(path)) return false;
            string[] folders = (Path.GetDirectoryName(path) ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in ignoreList.Select(e => (e ?? "").Trim().TrimEnd('\\', '/')).Where(e => e != ""))
            {
                if (Path.IsPathRooted(entry))
                {
                    if (path.Replace('\\', '/').StartsWith(entry.Replace('\\', '/') + "/", StringComparison.OrdinalIgnoreCase)) return true;
                }
                else if (folders.Any(folder => string.Equals(folder, entry, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The running Inventor ("Inventor.Application" in the running object table), or null when none runs.</summary>
        public static Inventor.Application GetRunningInventor()
        {
            try
            {
                return (Inventor.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Inventor.Application");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Loads the saved Vault logins; an empty list stays when the file is missing or unreadable.</summary>
        public static void LoadVaultLoginList(string file)
        {
            try
            {
                VaultLoginList = FX64Serialization.readXML<FX64VaultLoginList>(file);
            }
            catch (Exception ex)
            {
                Log("No Vault logins loaded from " + file + ": " + ex.Message);
            }
        }

        public static void SaveVaultLoginList(string file)
        {
            FX64Serialization.writeXML(VaultLoginList, file);
        }
    }
}
