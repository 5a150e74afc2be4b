// Stand-in for the Autodesk Vault server and its web services, answering from a vault kept as a
// folder tree on this machine. The vault named at login is a folder under the root set by the
// environment variable PELDARIX_VAULT_ROOT (default: the folder Vaults beside this library).
// Folders are Folders (the vault folder itself is "$"), files are Files with one version each. Ids
// are computed from the path inside the vault, so they stay the same in every process. Beside a
// file: "<name>.checkout" (its text names the user) marks it checked out, "<name>.png" is its
// thumbnail; a read-only file is locked; a folder holding ".library" is a library folder.
// Associations and BOMs come from the Inventor text format: "Ref: <path>[ reference]" lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>One vault folder tree. Every call reads the disk afresh, so it is safe from any thread.</summary>
    internal class VaultStore
    {
        private const string CheckoutSuffix = ".checkout";
        private const string ThumbnailSuffix = ".png";
        private const long MasterOffset = 1L << 48;
        internal readonly string Root;

        internal VaultStore(string root)
        {
            Root = Path.GetFullPath(root);
        }

        internal static long IdOf(string relativePath)
        {
            ulong hash = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(relativePath.Replace('\\', '/').ToLowerInvariant()))
                hash = (hash ^ b) * 1099511628211UL;
            return (long)(hash % (ulong)(MasterOffset - 1)) + 1;
        }

        private string Relative(string path)
        {
            return path.Length <= Root.Length ? "$" : "$/" + path.Substring(Root.Length + 1).Replace('\\', '/');
        }

        internal Folder FolderOf(string path)
        {
            return new Folder
            {
                Id = IdOf(Relative(path)),
                Name = path.Length <= Root.Length ? "$" : Path.GetFileName(path),
                IsLib = System.IO.File.Exists(Path.Combine(path, ".library"))
            };
        }

        private static bool IsVaultFile(string path)
        {
            string name = Path.GetFileName(path);
            if (name.StartsWith(".")) return false;
            foreach (string suffix in new[] { CheckoutSuffix, ThumbnailSuffix })
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(path.Substring(0, path.Length - suffix.Length)))
                    return false;
            return true;
        }

        internal File FileOf(string path)
        {
            string marker = path + CheckoutSuffix;
            bool checkedOut = System.IO.File.Exists(marker);
            long id = IdOf(Relative(path));
            return new File
            {
                Id = id,
                MasterId = id + MasterOffset,
                FolderId = IdOf(Relative(Path.GetDirectoryName(path))),
                Name = Path.GetFileName(path),
                VerNum = 1,
                Locked = (System.IO.File.GetAttributes(path) & FileAttributes.ReadOnly) != 0,
                CheckedOut = checkedOut,
                CkInDate = System.IO.File.GetLastWriteTime(path),
                CreateDate = checkedOut ? System.IO.File.GetLastWriteTime(marker) : System.IO.File.GetLastWriteTime(path),
                CreateUserName = Environment.UserName,
                CkOutUserId = checkedOut ? UserIdOf(CheckoutUser(path)) : 0
            };
        }

        internal static long UserIdOf(string name)
        {
            return IdOf("user:" + name);
        }

        private static string CheckoutUser(string path)
        {
            return System.IO.File.ReadAllText(path + CheckoutSuffix).Trim();
        }

        internal IEnumerable<string> AllFolders()
        {
            return new[] { Root }.Concat(Directory.GetDirectories(Root, "*", SearchOption.AllDirectories));
        }

        internal IEnumerable<string> FilesIn(string folder)
        {
            return Directory.GetFiles(folder).Where(IsVaultFile).OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        internal IEnumerable<string> AllFiles()
        {
            return AllFolders().SelectMany(FilesIn);
        }

        internal string FolderPath(long id)
        {
            string folder = AllFolders().FirstOrDefault(f => IdOf(Relative(f)) == id);
            if (folder == null) throw new ArgumentException("No folder with id " + id);
            return folder;
        }

        internal string FilePath(long id)
        {
            string file = AllFiles().FirstOrDefault(f => IdOf(Relative(f)) == id);
            if (file == null) throw new ArgumentException("No file with id " + id);
            return file;
        }

        internal string CheckoutUserName(long userId)
        {
            string name = AllFiles().Where(f => System.IO.File.Exists(f + CheckoutSuffix)).Select(CheckoutUser)
                .FirstOrDefault(user => UserIdOf(user) == userId);
            if (name == null) throw new ArgumentException("No user with id " + userId);
            return name;
        }

        internal byte[] Thumbnail(string path)
        {
            return System.IO.File.Exists(path + ThumbnailSuffix) ? System.IO.File.ReadAllBytes(path + ThumbnailSuffix) : null;
        }

        /// <summary>The "Ref:" lines of a file that name a file of this vault, with their "reference" mark.</summary>
        internal List<Tuple<string, bool>> References(string path)
        {
            var references = new List<Tuple<string, bool>>();
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (!line.StartsWith("Ref:", StringComparison.OrdinalIgnoreCase)) continue;
                string target = line.Substring(4).Trim();
                bool reference = target.EndsWith(" reference", StringComparison.OrdinalIgnoreCase);
                if (reference) target = target.Substring(0, target.Length - " reference".Length).Trim();
                target = target.Replace('\\', Path.DirectorySeparatorChar);
                target = Path.GetFullPath(Path.IsPathRooted(target) ? target : Path.Combine(Path.GetDirectoryName(path), target));
                if (target.StartsWith(Root + Path.DirectorySeparatorChar) && System.IO.File.Exists(target))
                    references.Add(Tuple.Create(target, reference));
            }
            return references;
        }
    }

    public class DocumentService
    {
        private readonly VaultStore store;
        internal DocumentService(VaultStore store) { this.store = store; }

        public Folder GetFolderRoot()
        {
            return store.FolderOf(store.Root);
        }

        /// <summary>The direct subfolders (recurse: all below); null when there are none.</summary>
        public Folder[] GetFoldersByParentId(long parentId, bool recurse)
        {
            string[] folders = Directory.GetDirectories(store.FolderPath(parentId), "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            return folders.Length == 0 ? null : folders.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(store.FolderOf).ToArray();
        }

        /// <summary>The files of a folder; null when there are none.</summary>
        public File[] GetLatestFilesByFolderId(long folderId, bool includeHidden)
        {
            File[] files = store.FilesIn(store.FolderPath(folderId)).Select(store.FileOf).ToArray();
            return files.Length == 0 ? null : files;
        }

        public File GetFileById(long fileId)
        {
            return store.FileOf(store.FilePath(fileId));
        }

        /// <summary>The content of a file (what the job server fetches for a Vault job).</summary>
        public byte[] DownloadFile(long fileId)
        {
            return System.IO.File.ReadAllBytes(store.FilePath(fileId));
        }

        public File GetLatestFileByMasterId(long masterId)
        {
            return GetFileById(masterId - (1L << 48));
        }

        /// <summary>An assembly's BOM from its Ref lines ("reference" overrides the component); null for other files.</summary>
        public BOM GetBOMByFileId(long fileId)
        {
            string path = store.FilePath(fileId);
            if (!path.EndsWith(".iam", StringComparison.OrdinalIgnoreCase)) return null;
            var references = store.References(path);
            return new BOM
            {
                CompArray = references.Select((r, i) => new BOMComp { Id = i + 1, XRefId = store.FileOf(r.Item1).Id, XRefTyp = XRefTypeEnum.kXRefTypeNormal }).ToArray(),
                InstArray = references.Select((r, i) => new BOMInst { Id = i + 1, BOMStructOverde = r.Item2 ? BOMStructureOverrideEnum.kXRefComponentOverrideType : BOMStructureOverrideEnum.None }).ToArray()
            };
        }

        /// <summary>
        /// Per file: its dependencies (the files its Ref lines name) when childType is Dependency, the
        /// files that depend on it when parentType is Dependency, and with includeRelatedDocuments
        /// also the drawings whose Ref lines name it. FileAssocs is null when there are none.
        /// </summary>
        private FileAssocArray Associations(string path, FileAssociationTypeEnum parentType, FileAssociationTypeEnum childType, bool includeRelatedDocuments)
        {
            File file = store.FileOf(path);
            var associations = new List<FileAssoc>();
            if (childType == FileAssociationTypeEnum.Dependency)
                associations.AddRange(store.References(path).Select(r => new FileAssoc { ParFile = file, CldFile = store.FileOf(r.Item1) }));
            if (parentType == FileAssociationTypeEnum.Dependency || includeRelatedDocuments)
            {
                foreach (string other in store.AllFiles())
                {
                    bool drawing = other.EndsWith(".idw", StringComparison.OrdinalIgnoreCase) || other.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase);
                    if ((parentType == FileAssociationTypeEnum.Dependency || drawing)
                        && store.References(other).Any(r => string.Equals(r.Item1, path, StringComparison.OrdinalIgnoreCase)))
                        associations.Add(new FileAssoc { ParFile = store.FileOf(other), CldFile = file });
                }
            }
            return new FileAssocArray { FileAssocs = associations.Count == 0 ? null : associations.ToArray() };
        }

        public FileAssocArray[] GetFileAssociationsByIds(long[] fileIds, FileAssociationTypeEnum parentAssociationType, bool parentRecurse,
            FileAssociationTypeEnum childAssociationType, bool childRecurse, bool includeRelatedDocuments, bool includeHidden)
        {
            return fileIds.Select(id => Associations(store.FilePath(id), parentAssociationType, childAssociationType, includeRelatedDocuments)).ToArray();
        }

        public FileAssocArray[] GetLatestFileAssociationsByMasterIds(long[] masterIds, FileAssociationTypeEnum parentAssociationType, bool parentRecurse,
            FileAssociationTypeEnum childAssociationType, bool childRecurse, bool includeRelatedDocuments, bool includeLibraryContents, bool includeHidden)
        {
            return masterIds.Select(id => Associations(store.FilePath(id - (1L << 48)), parentAssociationType, childAssociationType, includeRelatedDocuments)).ToArray();
        }
    }

    public class PropertyService
    {
        private const long ThumbnailId = 1, NameId = 2;
        private readonly VaultStore store;
        internal PropertyService(VaultStore store) { this.store = store; }

        public PropDef[] GetPropertyDefinitionsByEntityClassId(string entityClassId)
        {
            return new[]
            {
                new PropDef { Id = ThumbnailId, SysName = "Thumbnail" },
                new PropDef { Id = NameId, SysName = "Name" }
            };
        }

        /// <summary>One value per file and definition: the thumbnail's PNG bytes (or null), the name.</summary>
        public PropInst[] GetProperties(string entityClassId, long[] entityIds, long[] propertyDefIds)
        {
            return entityIds.SelectMany(id =>
                {
                    string path = store.FilePath(id);
                    return propertyDefIds.Select(def => new PropInst
                    {
                        EntityId = id,
                        PropDefId = def,
                        Val = def == ThumbnailId ? store.Thumbnail(path) : (object)Path.GetFileName(path)
                    });
                }).ToArray();
        }
    }

    public class AdminService
    {
        private readonly VaultStore store;
        internal AdminService(VaultStore store) { this.store = store; }

        /// <summary>A user that has files checked out (named in a checkout marker).</summary>
        public User GetUserByUserId(long userId)
        {
            return new User { Id = userId, Name = store.CheckoutUserName(userId) };
        }
    }
}

namespace Autodesk.Connectivity.WebServicesTools
{
    using Autodesk.Connectivity.WebServices;

    public class WebServiceManager
    {
        internal WebServiceManager(VaultStore store)
        {
            DocumentService = new DocumentService(store);
            PropertyService = new PropertyService(store);
            AdminService = new AdminService(store);
        }

        public DocumentService DocumentService { get; }
        public PropertyService PropertyService { get; }
        public AdminService AdminService { get; }
    }
}
