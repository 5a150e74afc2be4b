// Stand-in for Autodesk Inventor Apprentice: the server component, its file locations and design
// projects. Design projects are the *.ipj files of one folder, set by the environment variable
// PELDARIX_INVENTOR_PROJECTS (default: the folder InventorProjects beside this library). An .ipj
// is a small XML file:
//   <Project><WorkspacePath>.\Workspace</WorkspacePath><WorkgroupPaths><Path>..</Path></WorkgroupPaths>
//   <LibraryPaths/><ContentCenterPath/><FrequentlyUsedPaths/></Project>
// Relative paths start with "." and are resolved against the .ipj's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Inventor
{
    public enum LocationTypeEnum
    {
        kWorkspaceLocation = 45057, kLocalLocation = 45058, kWorkgroupLocation = 45059,
        kLibraryLocation = 45060, kUnknownLocation = 45061
    }

    /// <summary>
    /// Major is fixed here, whatever Apprentice is installed; Inventor's SoftwareVersion reports
    /// the release of the installation it runs on.
    /// </summary>
    public class SoftwareVersion
    {
        /// <summary>26: Inventor 2022.</summary>
        public int Major { get { return 26; } }
    }

    public class ApprenticeServerComponent
    {
        private static readonly object activeLock = new object();
        private static string activeProject;

        public SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion();
        public FileLocations FileLocations { get; } = new FileLocations();
        public DesignProjectManager DesignProjectManager { get; } = new DesignProjectManager();

        /// <summary>Reads a document; throws for a missing or unreadable file, never returns null.</summary>
        public ApprenticeServerDocument Open(string fullFileName)
        {
            // Any readable file opens here, whatever its content, and an unknown extension just
            // gives a kUnknownDocumentObject document; Inventor's Apprentice fails to open a file
            // that is not in a format it reads.
            return Read(fullFileName, false);
        }

        internal static ApprenticeServerDocument Read(string fullFileName, bool missingIsEmpty)
        {
            string path = FullPath(fullFileName, null);
            string[] lines = missingIsEmpty && !System.IO.File.Exists(path) ? new string[0] : System.IO.File.ReadAllLines(path);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == ".idw" || extension == ".dwg"
                ? new ApprenticeServerDrawingDocument(path, lines)
                : new ApprenticeServerDocument(path, lines);
        }

        /// <summary>A full path for a path written in a document or a project (Windows separators allowed).</summary>
        internal static string FullPath(string path, string folder)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(folder == null || Path.IsPathRooted(path) ? path : Path.Combine(folder, path));
        }

        internal static string ProjectsFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PELDARIX_INVENTOR_PROJECTS");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InventorProjects");
                return FullPath(folder, null);
            }
        }

        /// <summary>The active .ipj, shared by every component of the process: at first the first project of the folder.</summary>
        internal static string ActiveProject
        {
            get
            {
                lock (activeLock)
                {
                    if (activeProject == null || !System.IO.File.Exists(activeProject))
                        activeProject = DesignProjects.Files().FirstOrDefault() ?? "";
                    return activeProject;
                }
            }
            set
            {
                string path = FullPath(value, null);
                if (!System.IO.File.Exists(path) || !path.EndsWith(".ipj", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Not a design project: " + value);
                lock (activeLock) activeProject = path;
            }
        }
    }

    public class ApprenticeServerComponentClass : ApprenticeServerComponent
    {
    }

    public class FileLocations
    {
        /// <summary>The active design project; setting it activates that .ipj.</summary>
        public string FileLocationsFile
        {
            get { return ApprenticeServerComponent.ActiveProject; }
            set { ApprenticeServerComponent.ActiveProject = value; }
        }

        public string FileLocationsFilesDir { get { return ApprenticeServerComponent.ProjectsFolder; } }

        /// <summary>Where the file lies among the active project's locations.</summary>
        public void FindInLocations(string fileName, out string locationName, out LocationTypeEnum locationType)
        {
            string file = ApprenticeServerComponent.FullPath(fileName, null);
            DesignProject project = new DesignProjectManager().ActiveDesignProject;
            var locations = new List<Tuple<string, string, LocationTypeEnum>>();
            if (project.WorkspacePath != "") locations.Add(Tuple.Create("Workspace", project.WorkspacePath, LocationTypeEnum.kWorkspaceLocation));
            foreach (ProjectPath path in project.WorkgroupPaths) locations.Add(Tuple.Create(path.Name, path.Path, LocationTypeEnum.kWorkgroupLocation));
            foreach (ProjectPath path in project.LibraryPaths) locations.Add(Tuple.Create(path.Name, path.Path, LocationTypeEnum.kLibraryLocation));
            var match = locations.FirstOrDefault(l => file.StartsWith(l.Item2.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
            locationName = match == null ? "" : match.Item1;
            locationType = match == null ? LocationTypeEnum.kUnknownLocation : match.Item3;
        }
    }

    public class DesignProjectManager
    {
        public DesignProjects DesignProjects { get { return new DesignProjects(); } }

        /// <summary>Throws when no project is active (the folder holds none).</summary>
        public DesignProject ActiveDesignProject
        {
            get
            {
                string active = ApprenticeServerComponent.ActiveProject;
                if (active == "") throw new InvalidOperationException("No design project is active.");
                return new DesignProject(active);
            }
        }
    }

    public class DesignProjects : IEnumerable
    {
        internal static IEnumerable<string> Files()
        {
            string folder = ApprenticeServerComponent.ProjectsFolder;
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.ipj").OrderBy(f => f, StringComparer.OrdinalIgnoreCase) : Enumerable.Empty<string>();
        }

        public IEnumerator GetEnumerator()
        {
            return Files().Select(f => new DesignProject(f)).GetEnumerator();
        }
    }

    public class DesignProject
    {
        private static string Resolve(string path, string folder)
        {
            return string.IsNullOrWhiteSpace(path) ? "" : ApprenticeServerComponent.FullPath(path.Trim(), folder);
        }

        private static ProjectPaths Paths(XElement root, string name, string folder)
        {
            XElement paths = root.Element(name);
            if (paths == null) return new ProjectPaths(Enumerable.Empty<ProjectPath>());
            return new ProjectPaths(paths.Elements("Path").Select((p, i) => new ProjectPath((string)p.Attribute("Name") ?? name + (i + 1), Resolve(p.Value, folder))));
        }

        internal DesignProject(string fullFileName)
        {
            FullFileName = fullFileName;
            XElement root = XDocument.Load(fullFileName).Root;
            string folder = Path.GetDirectoryName(fullFileName);
            WorkspacePath = Resolve((string)root.Element("WorkspacePath"), folder);
            ContentCenterPath = Resolve((string)root.Element("ContentCenterPath"), folder);
            WorkgroupPaths = Paths(root, "WorkgroupPaths", folder);
            LibraryPaths = Paths(root, "LibraryPaths", folder);
            FrequentlyUsedPaths = Paths(root, "FrequentlyUsedPaths", folder);
        }

        public string FullFileName { get; }
        public string WorkspacePath { get; }
        public string ContentCenterPath { get; }
        public ProjectPaths WorkgroupPaths { get; }
        public ProjectPaths LibraryPaths { get; }
        public ProjectPaths FrequentlyUsedPaths { get; }
    }

    public class ProjectPaths : IEnumerable
    {
        private readonly List<ProjectPath> paths;
        internal ProjectPaths(IEnumerable<ProjectPath> paths) { this.paths = paths.ToList(); }
        public int Count { get { return paths.Count; } }
        public IEnumerator GetEnumerator()
        {
            return paths.GetEnumerator();
        }
    }

    public class ProjectPath
    {
        internal ProjectPath(string name, string path) { Name = name; Path = path; }
        public string Name { get; }
        public string Path { get; }
    }

    /// <summary>A running Inventor; none runs here, so nothing hands one out.</summary>
    public class Application
    {
        public FileLocations FileLocations { get; } = new FileLocations();
        public Documents Documents { get; } = new Documents();
    }

    public class Documents
    {
        /// <summary>
        /// Always zero here; Inventor's Documents.Count is the number of documents open in the
        /// session.
        /// </summary>
        public int Count { get { return 0; } }
    }
}
