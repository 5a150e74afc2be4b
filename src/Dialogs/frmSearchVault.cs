/*
 * Walks the Vault folder tree from its root with a stack of (path, folder) pairs and collects the
 * latest versions of .idw and .dwg files whose name contains the typed text. Each hit is kept with
 * the slash-joined path of its folder. The whole result is sorted by file name before
 * cmdSearch_Click fills the list. cmdShow_Click turns the chosen rows back into Vault File objects
 * through each row's Tag and hands them to the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

namespace PeldaRix.Dialogs
{
    /// <summary>
    /// Searches the Vault's drawings (.idw, .dwg) by a part of their name, folder by folder, and
    /// hands the chosen ones (all found when none is chosen) to the main window.
    /// </summary>
    public class frmSearchVault : Form
    {
        /// <summary>
        /// The main window: Search takes its current Vault connection, and cmdShow_Click passes the
        /// chosen drawings to it.
        /// </summary>
        private readonly frmMain owner;

        private TextBox txtSearch;
        private Button cmdSearch;
        private ListView lvwFound;
        private Button cmdShow;
        private Button cmdClose;
        private IContainer components = null;

        public frmSearchVault(frmMain owner, WebServiceManager serviceManager)
        {
            // The search reads the main window's connection each time, so a new login is used.
            this.owner = owner;
            InitializeComponent();
            // The captions are German only when Language is exactly "Deutsch"; any other value
            // gives English.
            bool german = TORDARIX_Utility.Language == "Deutsch";
            this.Text = german ? "Vault durchsuchen" : "Search Vault";
            cmdSearch.Text = german ? "Suchen" : "Search";
            cmdShow.Text = german ? "Zeichnungen übernehmen" : "Use drawings";
            cmdClose.Text = german ? "Schließen" : "Close";
        }

        /// <summary>The drawings whose name contains the text, in every folder below the root.</summary>
        internal List<Tuple<string, Autodesk.Connectivity.WebServices.File>> Search(string text)
        {
            var found = new List<Tuple<string, Autodesk.Connectivity.WebServices.File>>();
            WebServiceManager serviceManager = owner.Vault.con.WebServiceManager;
            // Popping from the stack goes depth first. A subfolder's path is its parent's path
            // plus "/" and its name, so root R with A containing B gives "R/A/B".
            var folders = new Stack<Tuple<string, Folder>>();
            Folder root = serviceManager.DocumentService.GetFolderRoot();
            folders.Push(Tuple.Create(root.Name, root));
            while (folders.Count > 0)
            {
                Tuple<string, Folder> folder = folders.Pop();
                // A null array from the service counts as empty. Only direct children are asked
                // for, because pushing them onto the stack already covers the deeper levels.
                foreach (Folder sub in serviceManager.DocumentService.GetFoldersByParentId(folder.Item2.Id, false) ?? new Folder[0])
                    folders.Push(Tuple.Create(folder.Item1 + "/" + sub.Name, sub));
                foreach (Autodesk.Connectivity.WebServices.File file in serviceManager.DocumentService.GetLatestFilesByFolderId(folder.Item2.Id, true) ?? new Autodesk.Connectivity.WebServices.File[0])
                {
                    // The extension is lowercased, so "PART.IDW" matches. A name without an
                    // extension gives "" and is skipped.
                    string extension = Path.GetExtension(file.Name).ToLower();
                    // The text is trimmed and compared without case. An empty or blank search
                    // string matches at index 0, so every drawing is listed.
                    if ((extension == ".idw" || extension == ".dwg") && file.Name.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                        found.Add(Tuple.Create(folder.Item1, file));
                }
            }
            // Sorting by name without case hides the stack's folder order. OrderBy is stable, so
            // equal names keep their walk order.
            return found.OrderBy(f => f.Item2.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private void cmdSearch_Click(object sender, EventArgs e)
        {
            // The list is cleared first. Search builds its whole result before any row is added,
            // so a failing search leaves the list empty under the warning.
            lvwFound.BeginUpdate();
            lvwFound.Items.Clear();
            try
            {
                // The columns are file name and folder path. The Tag holds the File object that
                // cmdShow_Click reads back.
                foreach (var hit in Search(txtSearch.Text))
                    lvwFound.Items.Add(new ListViewItem(new[] { hit.Item2.Name, hit.Item1 }) { Tag = hit.Item2 });
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            lvwFound.EndUpdate();
        }

        private void cmdShow_Click(object sender, EventArgs e)
        {
            // If rows are selected, only those are used; if none are, every listed row is.
            IEnumerable<ListViewItem> items = lvwFound.SelectedItems.Count > 0 ? lvwFound.SelectedItems.Cast<ListViewItem>() : lvwFound.Items.Cast<ListViewItem>();
            Autodesk.Connectivity.WebServices.File[] files = items.Select(i => (Autodesk.Connectivity.WebServices.File)i.Tag).ToArray();
            // With an empty list nothing happens and the dialog stays open.
            if (files.Length == 0) return;
            // The main window takes the drawings once this dialog has closed.
            owner.BeginInvoke(new Action(() => owner.ShowFoundVaultDrawings(files)));
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter runs the search because cmdSearch is the AcceptButton. Esc closes the dialog
        /// through cmdClose, which is the CancelButton and returns DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtSearch = new TextBox();
            this.cmdSearch = new Button();
            this.lvwFound = new ListView();
            this.cmdShow = new Button();
            this.cmdClose = new Button();
            this.SuspendLayout();
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new Point(12, 14);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new Size(440, 23);
            // 
            // cmdSearch
            // 
            this.cmdSearch.FlatStyle = FlatStyle.Flat;
            this.cmdSearch.Location = new Point(460, 12);
            this.cmdSearch.Name = "cmdSearch";
            this.cmdSearch.Size = new Size(112, 26);
            this.cmdSearch.Click += new EventHandler(this.cmdSearch_Click);
            // 
            // lvwFound
            // 
            this.lvwFound.Columns.Add("Name", 260);
            this.lvwFound.Columns.Add("Folder", 280);
            this.lvwFound.FullRowSelect = true;
            this.lvwFound.HideSelection = false;
            this.lvwFound.Location = new Point(12, 46);
            this.lvwFound.Name = "lvwFound";
            this.lvwFound.Size = new Size(560, 260);
            this.lvwFound.View = View.Details;
            // 
            // cmdShow
            // 
            this.cmdShow.FlatStyle = FlatStyle.Flat;
            this.cmdShow.Location = new Point(322, 316);
            this.cmdShow.Name = "cmdShow";
            this.cmdShow.Size = new Size(160, 26);
            this.cmdShow.Click += new EventHandler(this.cmdShow_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.DialogResult = DialogResult.Cancel;
            this.cmdClose.FlatStyle = FlatStyle.Flat;
            this.cmdClose.Location = new Point(487, 316);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new Size(85, 26);
            // 
            // frmSearchVault
            // 
            this.AcceptButton = this.cmdSearch;
            this.BackColor = Color.White;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new Size(584, 354);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.cmdSearch);
            this.Controls.Add(this.lvwFound);
            this.Controls.Add(this.cmdShow);
            this.Controls.Add(this.cmdClose);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSearchVault";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
