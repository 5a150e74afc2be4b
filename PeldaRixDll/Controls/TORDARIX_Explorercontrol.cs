using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PeldaRix;

namespace TORDARIX_Explorer
{
    /// <summary>
    /// A folder tree and the list of the files in the selected folder (or below it, with
    /// RecursiveFileSearch) that match FileSearchPattern ('|'-separated), leaving out the folders of
    /// IgnoreList. SelectedFiles are the checked files when check boxes show, else the selected ones.
    /// </summary>
    public class TORDARIX_Explorercontrol : UserControl
    {
        public enum DisplayLanguageEnum
        {
            English,
            German
        }

        private const string DummyNode = "…";
        private readonly SplitContainer split;
        private readonly TreeView trvFolders;
        public ListView lvwFiles;
        private readonly ColumnHeader clmName, clmFolder, clmModified;
        private string fileSearchPattern = "*.*";
        private List<string> ignoreList;
        private bool recursiveFileSearch, showFoldersInListview;
        private DisplayLanguageEnum displayLanguage;

        public TORDARIX_Explorercontrol()
        {
            split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 250 };
            trvFolders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            lvwFiles = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
            clmName = lvwFiles.Columns.Add("Name", 250);
            clmFolder = lvwFiles.Columns.Add("Folder", 250);
            clmModified = lvwFiles.Columns.Add("Modified", 130);
            split.Panel1.Controls.Add(trvFolders);
            split.Panel2.Controls.Add(lvwFiles);
            Controls.Add(split);
            trvFolders.BeforeExpand += (s, e) => FillChildren(e.Node);
            trvFolders.AfterSelect += (s, e) => FillFiles();
            lvwFiles.ItemActivate += (s, e) =>
            {
                if (lvwFiles.SelectedItems.Count == 1 && Directory.Exists((string)lvwFiles.SelectedItems[0].Tag))
                    SetSelelectedPath((string)lvwFiles.SelectedItems[0].Tag);
            };
            foreach (string root in Environment.GetLogicalDrives())
                trvFolders.Nodes.Add(FolderNode(root, root));
        }

        public DisplayLanguageEnum DisplayLanguage
        {
            get => displayLanguage;
            set
            {
                displayLanguage = value;
                bool german = value == DisplayLanguageEnum.German;
                clmName.Text = "Name";
                clmFolder.Text = german ? "Ordner" : "Folder";
                clmModified.Text = german ? "Geändert" : "Modified";
            }
        }

        public string FileSearchPattern
        {
            get => fileSearchPattern;
            set { fileSearchPattern = value; FillFiles(); }
        }

        public List<string> IgnoreList
        {
            get => ignoreList;
            set { ignoreList = value; FillFiles(); }
        }

        public bool RecursiveFileSearch
        {
            get => recursiveFileSearch;
            set { recursiveFileSearch = value; FillFiles(); }
        }

        public bool MultiSelect
        {
            get => lvwFiles.MultiSelect;
            set => lvwFiles.MultiSelect = value;
        }

        public bool ShowCheckboxesInListview
        {
            get => lvwFiles.CheckBoxes;
            set => lvwFiles.CheckBoxes = value;
        }

        public bool ShowFoldersInListview
        {
            get => showFoldersInListview;
            set { showFoldersInListview = value; FillFiles(); }
        }

        /// <summary>The selected folder; "" when none is.</summary>
        public string SelectedPath => trvFolders.SelectedNode?.Tag as string ?? "";

        /// <summary>The full paths of the checked (with check boxes) or selected files.</summary>
        public List<string> SelectedFiles =>
            lvwFiles.Items.Cast<ListViewItem>().Where(item => ShowCheckboxesInListview ? item.Checked : item.Selected)
            .Select(item => (string)item.Tag).Where(System.IO.File.Exists).ToList();

        /// <summary>Selects a folder, or a file's folder and the file.</summary>
        public void SetSelelectedPath(string path)
        {
            string full = Path.GetFullPath(path);
            bool isFile = System.IO.File.Exists(full);
            string folder = isFile ? Path.GetDirectoryName(full) : full;
            TreeNodeCollection nodes = trvFolders.Nodes;
            TreeNode found = null;
            trvFolders.BeginUpdate();
            while (true)
            {
                TreeNode next = nodes.Cast<TreeNode>().FirstOrDefault(n => IsSameOrParent((string)n.Tag, folder));
                if (next == null) break;
                found = next;
                if (string.Equals(((string)next.Tag).TrimEnd('/', '\\'), folder.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase)) break;
                FillChildren(next);
                next.Expand();
                nodes = next.Nodes;
            }
            if (found != null && trvFolders.SelectedNode != found) trvFolders.SelectedNode = found;
            trvFolders.EndUpdate();
            if (found == null) return;
            FillFiles();
            if (isFile)
                foreach (ListViewItem item in lvwFiles.Items)
                    item.Selected = string.Equals((string)item.Tag, full, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameOrParent(string parent, string path)
        {
            string p = parent.TrimEnd('/', '\\');
            return string.Equals(p, path.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(p + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private TreeNode FolderNode(string path, string text)
        {
            var node = new TreeNode(text) { Tag = path };
            node.Nodes.Add(DummyNode);
            return node;
        }

        private bool Ignored(string folder) => TORDARIX_Utility.PathContainsIgnoredFolder(Path.Combine(folder, "x"), ignoreList);

        private IEnumerable<string> SubFolders(string folder)
        {
            try
            {
                return Directory.GetDirectories(folder).Where(d => !Ignored(d)).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Enumerable.Empty<string>();
            }
        }

        private void FillChildren(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Text != DummyNode || node.Nodes[0].Tag != null) return;
            node.Nodes.Clear();
            foreach (string sub in SubFolders((string)node.Tag))
                node.Nodes.Add(FolderNode(sub, Path.GetFileName(sub)));
        }

        /// <summary>The files of a folder matching the pattern, and with recursion those of its subfolders.</summary>
        private IEnumerable<string> MatchingFiles(string folder)
        {
            string[] patterns = (fileSearchPattern ?? "*.*").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> files;
            try
            {
                files = patterns.SelectMany(p => Directory.GetFiles(folder, p.Trim())).Distinct().ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                files = Enumerable.Empty<string>();
            }
            return recursiveFileSearch ? files.Concat(SubFolders(folder).SelectMany(MatchingFiles)) : files;
        }

        private void FillFiles()
        {
            string folder = SelectedPath;
            lvwFiles.BeginUpdate();
            lvwFiles.Items.Clear();
            if (folder != "" && !Ignored(folder))
            {
                if (showFoldersInListview)
                    foreach (string sub in SubFolders(folder))
                        lvwFiles.Items.Add(new ListViewItem(new[] { Path.GetFileName(sub), folder, "" }) { Tag = sub, ForeColor = Color.SteelBlue });
                foreach (string file in MatchingFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    lvwFiles.Items.Add(new ListViewItem(new[] { Path.GetFileName(file), Path.GetDirectoryName(file), System.IO.File.GetLastWriteTime(file).ToString("g") }) { Tag = file });
            }
            lvwFiles.EndUpdate();
        }
    }
}
