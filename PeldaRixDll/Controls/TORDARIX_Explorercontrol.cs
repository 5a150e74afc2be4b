/*
 * Builds a two-pane file picker: a folder tree that is filled lazily, and a details list of the
 * files in the selected folder. Each tree node keeps its full path in Tag and starts with a
 * placeholder child so that it shows an expander; FillChildren replaces the placeholder with the
 * real subfolders on first need. Selecting a node runs FillFiles, which lists subfolders
 * (optionally) and then the MatchingFiles results, each item again tagged with its full path;
 * changing a search option refills the list too. SetSelelectedPath walks down from the drive
 * roots, filling and expanding on the way, and listedFolder records which folder the list
 * currently shows.
 */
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

        /// <summary>
        /// FillChildren recognises the placeholder by this text together with a null Tag; real
        /// folder nodes always carry a path in Tag.
        /// </summary>
        private const string DummyNode = "…";
        private SplitContainer split;
        private TreeView trvFolders;
        public ListView lvwFiles;
        private ColumnHeader clmName, clmFolder, clmModified;
        private string fileSearchPattern = "*.*";
        private List<string> ignoreList;
        private bool recursiveFileSearch, showFoldersInListview;
        private DisplayLanguageEnum displayLanguage;
        /// <summary>
        /// Compared in trvFolders_AfterSelect so that selecting the already listed folder again
        /// keeps the list.
        /// </summary>
        private string listedFolder;

        public TORDARIX_Explorercontrol()
        {
            InitializeComponent();
            // Each drive root becomes a top node, with its path as both the text and the Tag.
            foreach (string root in Environment.GetLogicalDrives())
                trvFolders.Nodes.Add(FolderNode(root, root));
        }

        private void InitializeComponent()
        {
            this.split = new SplitContainer();
            this.trvFolders = new TreeView();
            this.lvwFiles = new ListView();
            this.clmName = new ColumnHeader();
            this.clmFolder = new ColumnHeader();
            this.clmModified = new ColumnHeader();
            this.split.Dock = DockStyle.Fill;
            this.split.SplitterDistance = 250;
            this.split.Panel1.Controls.Add(this.trvFolders);
            this.split.Panel2.Controls.Add(this.lvwFiles);
            this.trvFolders.Dock = DockStyle.Fill;
            this.trvFolders.HideSelection = false;
            this.trvFolders.BeforeExpand += this.trvFolders_BeforeExpand;
            this.trvFolders.AfterSelect += this.trvFolders_AfterSelect;
            this.clmName.Text = "Name";
            this.clmName.Width = 250;
            this.clmFolder.Text = "Folder";
            this.clmFolder.Width = 250;
            this.clmModified.Text = "Modified";
            this.clmModified.Width = 130;
            this.lvwFiles.Columns.AddRange(new ColumnHeader[] { this.clmName, this.clmFolder, this.clmModified });
            this.lvwFiles.Dock = DockStyle.Fill;
            this.lvwFiles.View = View.Details;
            this.lvwFiles.FullRowSelect = true;
            this.lvwFiles.HideSelection = false;
            this.lvwFiles.ItemActivate += this.lvwFiles_ItemActivate;
            this.Controls.Add(this.split);
        }

        private void trvFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Filling before the node expands means an opened node shows its real subfolders, or
            // no children at all if it has none.
            FillChildren(e.Node);
        }

        private void trvFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Mono selects the node again when the tree gets its window; the listed files and
            // their selection stay then.
            if (SelectedPath != listedFolder) FillFiles();
        }

        private void lvwFiles_ItemActivate(object sender, EventArgs e)
        {
            // Activating a folder row (ShowFoldersInListview) opens that folder in the tree;
            // activating a file, or several rows at once, does nothing.
            if (lvwFiles.SelectedItems.Count == 1 && Directory.Exists((string)lvwFiles.SelectedItems[0].Tag))
                SetSelelectedPath((string)lvwFiles.SelectedItems[0].Tag);
        }

        public DisplayLanguageEnum DisplayLanguage
        {
            get { return displayLanguage; }
            set
            {
                displayLanguage = value;
                // The Name column reads the same in both languages.
                bool german = value == DisplayLanguageEnum.German;
                clmName.Text = "Name";
                clmFolder.Text = german ? "Ordner" : "Folder";
                clmModified.Text = german ? "Geändert" : "Modified";
            }
        }

        public string FileSearchPattern
        {
            get { return fileSearchPattern; }
            // An unchanged pattern skips the refill, so the current selection survives.
            set { if (fileSearchPattern == value) return; fileSearchPattern = value; FillFiles(); }
        }

        public List<string> IgnoreList
        {
            get { return ignoreList; }
            // Any change, including setting to or from null, refills the list; only two equal
            // non-null lists are skipped.
            set { if (ignoreList != null && value != null && ignoreList.SequenceEqual(value)) return; ignoreList = value; FillFiles(); }
        }

        public bool RecursiveFileSearch
        {
            get { return recursiveFileSearch; }
            // Refills even when the value is unchanged, unlike FileSearchPattern.
            set { recursiveFileSearch = value; FillFiles(); }
        }

        public bool MultiSelect
        {
            get { return lvwFiles.MultiSelect; }
            set { lvwFiles.MultiSelect = value; }
        }

        public bool ShowCheckboxesInListview
        {
            get { return lvwFiles.CheckBoxes; }
            set { lvwFiles.CheckBoxes = value; }
        }

        public bool ShowFoldersInListview
        {
            get { return showFoldersInListview; }
            set { showFoldersInListview = value; FillFiles(); }
        }

        /// <summary>The selected folder; "" when none is.</summary>
        public string SelectedPath
        {
            // The Tag that FolderNode set holds the full path.
            get { return trvFolders.SelectedNode == null ? "" : (string)trvFolders.SelectedNode.Tag; }
        }

        /// <summary>The full paths of the checked (with check boxes) or selected files.</summary>
        public List<string> SelectedFiles
        {
            get
            {
                // With check boxes shown, selection is ignored, and without them checks are
                // ignored; File.Exists drops folder rows and files deleted since the list was
                // filled.
                return lvwFiles.Items.Cast<ListViewItem>().Where(item => ShowCheckboxesInListview ? item.Checked : item.Selected)
                    .Select(item => (string)item.Tag).Where(System.IO.File.Exists).ToList();
            }
        }

        /// <summary>Selects a folder, or a file's folder and the file (checked too, for SelectedFiles).</summary>
        public void SetSelelectedPath(string path)
        {
            // GetFullPath resolves a relative path against the current directory before the tree
            // is searched.
            string full = Path.GetFullPath(path);
            bool isFile = System.IO.File.Exists(full);
            string folder = isFile ? Path.GetDirectoryName(full) : full;
            TreeNodeCollection nodes = trvFolders.Nodes;
            TreeNode found = null;
            trvFolders.BeginUpdate();
            while (true)
            {
                // At each level this takes the child whose path is the target itself or one of its
                // ancestors. For the target C:\a\b it finds C:\, then C:\a, then C:\a\b, where it
                // stops.
                TreeNode next = nodes.Cast<TreeNode>().FirstOrDefault(n => IsSameOrParent((string)n.Tag, folder));
                if (next == null) break;
                found = next;
                // Trailing separators are trimmed on both sides because a drive root keeps its own
                // ("C:\").
                if (string.Equals(((string)next.Tag).TrimEnd('/', '\\'), folder.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase)) break;
                // The children must exist before the next pass searches next.Nodes; FillChildren
                // does nothing if the node is already filled.
                FillChildren(next);
                next.Expand();
                nodes = next.Nodes;
            }
            // Setting SelectedNode raises AfterSelect; skipping this when the node is already
            // selected avoids a redundant event.
            if (found != null && trvFolders.SelectedNode != found) trvFolders.SelectedNode = found;
            trvFolders.EndUpdate();
            // Nothing changes when no drive root matches. When the walk stops earlier, for example
            // at an ignored or unreadable folder, the deepest matching ancestor is selected and
            // listed instead.
            if (found == null) return;
            // Listing again here makes sure the list is current before the file is marked, even if
            // AfterSelect has just filled it.
            FillFiles();
            if (isFile)
                foreach (ListViewItem item in lvwFiles.Items)
                    item.Selected = item.Checked = string.Equals((string)item.Tag, full, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameOrParent(string parent, string path)
        {
            string p = parent.TrimEnd('/', '\\');
            // The separator suffix stops C:\ab from counting as inside C:\a. A root such as "C:\"
            // is trimmed to "C:" and then gets its separator back, so paths below a root still
            // match.
            return string.Equals(p, path.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(p + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private TreeNode FolderNode(string path, string text)
        {
            var node = new TreeNode(text) { Tag = path };
            // The placeholder gives every folder an expander before its contents have been read.
            node.Nodes.Add(DummyNode);
            return node;
        }

        private bool Ignored(string folder)
        {
            return TORDARIX_Utility.PathContainsIgnoredFolder(Path.Combine(folder, "x"), ignoreList);
        }

        private IEnumerable<string> SubFolders(string folder)
        {
            try
            {
                // Ignored subfolders are dropped here, so they never appear in the tree, the list
                // or a recursive search; the rest are sorted ignoring case.
                return Directory.GetDirectories(folder).Where(d => !Ignored(d)).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch (IOException)
            {
                // A folder that can't be read yields no subfolders instead of an error.
                return Enumerable.Empty<string>();
            }
            catch (UnauthorizedAccessException)
            {
                return Enumerable.Empty<string>();
            }
        }

        private void FillChildren(TreeNode node)
        {
            // Only a node whose single child is the placeholder gets filled; a node that is
            // already filled, or was filled and found empty, is left alone, so repeated calls cost
            // nothing.
            if (node.Nodes.Count != 1 || node.Nodes[0].Text != DummyNode || node.Nodes[0].Tag != null) return;
            node.Nodes.Clear();
            foreach (string sub in SubFolders((string)node.Tag))
                node.Nodes.Add(FolderNode(sub, Path.GetFileName(sub)));
        }

        /// <summary>The files of a folder matching the pattern, and with recursion those of its subfolders.</summary>
        private IEnumerable<string> MatchingFiles(string folder)
        {
            // "*.dwg|*.idw" gives two patterns, each trimmed; empty parts such as those from "||"
            // are removed, and a null pattern becomes "*.*".
            string[] patterns = (fileSearchPattern ?? "*.*").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<string> files;
            try
            {
                // Distinct removes a file that two patterns both match, as with "*.*|*.dwg";
                // ToList makes the listing happen inside the try.
                files = patterns.SelectMany(p => Directory.GetFiles(folder, p.Trim())).Distinct().ToList();
            }
            catch (IOException)
            {
                files = Enumerable.Empty<string>();
            }
            catch (UnauthorizedAccessException)
            {
                files = Enumerable.Empty<string>();
            }
            if (!recursiveFileSearch) return files;
            // The recursion is lazy: subfolders are read and descended only while the result is
            // enumerated, which happens in FillFiles.
            return files.Concat(SubFolders(folder).Where(NotLinked).SelectMany(MatchingFiles));
        }

        /// <summary>
        /// False for a linked folder, which is not followed since a link to a parent would loop,
        /// and for one that vanished or can't be read since it was listed.
        /// </summary>
        private static bool NotLinked(string folder)
        {
            try
            {
                // The ReparsePoint attribute marks junctions and symbolic links.
                return (System.IO.File.GetAttributes(folder) & FileAttributes.ReparsePoint) == 0;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private void FillFiles()
        {
            string folder = SelectedPath;
            listedFolder = folder;
            lvwFiles.BeginUpdate();
            // The list is always cleared, so when no folder is selected, or the folder is ignored,
            // it ends up empty.
            lvwFiles.Items.Clear();
            if (folder != "" && !Ignored(folder))
            {
                if (showFoldersInListview)
                    foreach (string sub in SubFolders(folder))
                        lvwFiles.Items.Add(new ListViewItem(new[] { Path.GetFileName(sub), folder, "" }) { Tag = sub, ForeColor = Color.SteelBlue });
                // Files are sorted by full path ignoring case, which with recursion interleaves
                // folders by their path text.
                foreach (string file in MatchingFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    lvwFiles.Items.Add(new ListViewItem(new[] { Path.GetFileName(file), Path.GetDirectoryName(file), System.IO.File.GetLastWriteTime(file).ToString("g") }) { Tag = file });
            }
            lvwFiles.EndUpdate();
        }
    }
}
