// Stand-in for Windows Explorer (explorer.exe): hands the folder or host it is asked to show to the
// desktop's opener, xdg-open. A network path, "\\host" or "\\host\share\…", becomes smb://host/share/…/.
// Mono's launcher removes the backslashes of a Windows-style argument ("\\host" arrives as "\host",
// "/home/u\Job" as "/home/uJob"), so a network path is told by its first backslash alone, and a path
// that does not exist is looked up again, folder by folder, with the separators put back.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Explorer
{
    static class Program
    {
        static int Main(string[] args)
        {
            string target = string.Join(" ", args).Trim().Trim('"');
            if (target.StartsWith("\\"))
                target = "smb://" + target.Replace('\\', '/').Trim('/') + "/";
            else
            {
                target = target.Replace('\\', '/');
                if (!Directory.Exists(target) && !File.Exists(target) && Path.IsPathRooted(target))
                    target = Find("/", target.Trim('/')) ?? target;
            }
            using (Process opener = Process.Start(new ProcessStartInfo("xdg-open", "\"" + target.Replace("\"", "\\\"") + "\"") { UseShellExecute = false }))
            {
                opener.WaitForExit();
                return opener.ExitCode;
            }
        }

        /// <summary>The entry below folder whose path, without separators, is rest.</summary>
        private static string Find(string folder, string rest)
        {
            if (rest.Length == 0) return folder;
            string[] entries;
            try
            {
                entries = Directory.GetFileSystemEntries(folder);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            foreach (string entry in entries.OrderByDescending(e => Path.GetFileName(e).Length))
            {
                string name = Path.GetFileName(entry);
                if (!rest.StartsWith(name, StringComparison.Ordinal)) continue;
                string found = Directory.Exists(entry) ? Find(entry, rest.Substring(name.Length).TrimStart('/'))
                    : rest.Length == name.Length ? entry : null;
                if (found != null) return found;
            }
            return null;
        }
    }
}
