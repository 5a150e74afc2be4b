/*
 * Event handlers for the main form's help, support and selection menus and for its project list,
 * drawing list and assembly tree. The support handlers gather recent log files or open a blank
 * mail through the email helper, falling back to a message box when no mail client can be reached.
 * Hovering over the drawing list shows floating thumbnails and file names beside the cursor, read
 * from local paths or from Vault depending on the selected tab. The tree menu handlers change many
 * check states with AfterCheck detached, then call it once so the drawing list is refilled a
 * single time. In trial mode, bulk selection of drawings is refused and single checks stop at
 * four.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Design;
using Autodesk.Connectivity.WebServices;
using Microsoft.VisualBasic;
using Autodesk.Connectivity.WebServicesTools;
using System.Xml.Linq;
using System.Drawing;
using File = System.IO.File;

using System.Security.Cryptography;

namespace PeldaRix
{
    public partial class frmMain : Form
    {
        private void tmiInhalt_Click(object sender, EventArgs e)
        {
            // Takes the assembly's folder, lowercases it and swaps a "\system" segment for
            // "\helpfiles"; for example "C:\App\System" becomes "c:\app\helpfiles" before the help
            // file name is appended. A folder without that segment is used unchanged.
            string sHelpfiles = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType()).Location).ToLower().Replace(@"\system", @"\helpfiles") + @"\PeldaRix.chm";

            // If the help file is missing the click does nothing, with no message.
            if (File.Exists(sHelpfiles))
            {
                Process oProcess = new Process();
                // Starting the file hands it to whatever program the shell associates with it; a
                // failure is shown to the user in full.
                try
                {
                    oProcess.StartInfo.FileName = sHelpfiles;
                    oProcess.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }
        private void tmiBugReport_Click(object sender, EventArgs e)
        {
            // Only the exact value "Deutsch" selects the German form; every other language gets
            // the English one.
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                Process.Start("http://www.plotvendor.example/form.php?lang=&current=one&sub=f&option=com_performs&formid=11");
            }
            else
            {
                Process.Start("http://www.plotvendor.example/form.php?lang=en&current=one&sub=f&option=com_performs&formid=12");

            }
        }

        private void tmiLogdateienSenden_Click(object sender, EventArgs e)
        {
            try
            {
                // Logs are expected in a "Log" folder next to the running executable.
                string sLogDir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Log");

                PeldaRixDll.TORDARIX_Email oEmail = new PeldaRixDll.TORDARIX_Email();
                oEmail.AddRecipientTo("info@plotvendor.example");

                bool AttachmentAdded = false;

                // Without the folder no attachment is added, so nothing is sent and no mail window
                // opens.
                if (Directory.Exists(sLogDir))
                {
                    //Hole Dateien aus Log Ordner und sortiere sie nach Datum
                    var files = Directory.GetFiles(sLogDir, "*.txt", SearchOption.TopDirectoryOnly);
                    var dFiles = new Dictionary<string, DateTime>();

                    // The dictionary pairs each path with its last write time so the two groups
                    // below can be sorted newest first.
                    foreach (var file in files) dFiles.Add(file, File.GetLastWriteTime(file));


                    // AttachmentAdded becomes true whenever any .txt file exists, even if no name
                    // contains "JobServer" or "Client" and nothing was attached.
                    if (files.Length > 0)
                    {

                        //Die 5 letzten erstellten Dateien anhängen
                        string[] FilesJobserver = dFiles.OrderByDescending(f => f.Value).Where(f => f.Key.Contains("JobServer")).Select(f => f.Key).ToArray();
                        string[] FilesClient = dFiles.OrderByDescending(f => f.Value).Where(f => f.Key.Contains("Client")).Select(f => f.Key).ToArray();

                        // Each group is capped at five files. For example, with 7 job server logs
                        // iMaxCount is 5 and the loop runs i = 4 down to 0, attaching the fifth
                        // newest first and the newest last.
                        int iMaxCount = FilesJobserver.Length;
                        if (FilesJobserver.Length > 5) iMaxCount = 5;

                        for (int i = (iMaxCount - 1); i > -1; i--)
                        {
                            oEmail.AddAttachment(FilesJobserver[i]);
                        }

                        iMaxCount = FilesClient.Length;
                        if (FilesClient.Length > 5) iMaxCount = 5;

                        // Same cap and reverse order for the client logs, which are attached after
                        // the job server logs.
                        for (int i = (iMaxCount - 1); i > -1; i--)
                        {
                            oEmail.AddAttachment(FilesClient[i]);
                        }

                        AttachmentAdded = true;

                    }
                }

                if (AttachmentAdded)
                {
                    // The body is a placeholder asking the user to describe the error before
                    // sending.
                    string sTempBody;
                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        sTempBody = "BITTE EINE KURZE FEHLERBESCHREIBUNG ANGEBEN!";
                    }
                    else
                    {
                        sTempBody = "PLEASE ADD A SHORT ERROR DESCRIPTION HERE!";
                    }

                    oEmail.SendMailPopup("Log files", sTempBody);
                }
            }
            catch
            {
                // Any failure while collecting or attaching logs falls back to an empty support
                // mail without attachments.
                try
                {
                    PeldaRixDll.TORDARIX_Email oEmail = new PeldaRixDll.TORDARIX_Email();
                    oEmail.AddRecipientTo("info@plotvendor.example");
                    oEmail.SendMailPopup("Support", "");
                }
                catch
                {
                    // Reached only when even the plain mail could not be opened; the user is given
                    // the address to write to by hand.
                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        MessageBox.Show("PeldaRix konnte nicht auf das Email Programm zugreifen. Sie können TORDARIX Software Solutions über die Email Addresse info@plotvendor.example erreichen", "Fehler beim Zugriff auf Email Programm", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("PeldaRix failed to open the email client program. You can contact TORDARIX Software Solutions by writing an email to info@plotvendor.example", "Failed to open email client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    }
                }
            }




        }

        /// <summary>
        /// Opens a new mail to the support address with subject "Support" and an empty body, or
        /// tells the user in their language that the mail program could not be reached.
        /// </summary>
        private void tmiKontakt_Click(object sender, EventArgs e)
        {
            try
            {
                PeldaRixDll.TORDARIX_Email oEmail = new PeldaRixDll.TORDARIX_Email();
                oEmail.AddRecipientTo("info@plotvendor.example");
                oEmail.SendMailPopup("Support", "");
            }
            catch
            {
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    MessageBox.Show("PeldaRix konnte nicht auf das Email Programm zugreifen. Sie können TORDARIX Software Solutions über die Email Addresse info@plotvendor.example erreichen", "Fehler beim Zugriff auf Email Programm", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show("PeldaRix failed to open the email client program. You can contact TORDARIX Software Solutions by writing an email to info@plotvendor.example", "Failed to open email client", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }

            }


            return;
        }

        private void lvwProjects_Resize(object sender, EventArgs e)
        {
            // Column 1 takes the list width minus 244 pixels, e.g. a 600 pixel wide list gives it
            // 356.
            lvwProjects.Columns[1].Width = lvwProjects.Width - 240 - 4;
        }

        private void lvwProjects_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // The state of the current project location is saved and written to settings
                // before the active project changes.
                if (lvwProjects.SelectedItems.Count > 0)
                {
                    saveProjectLocationState();
                    AppSettings.Save();
                }

                // Image 1 marks every project as inactive, then image 0 marks the chosen one; any
                // exception here is swallowed.
                foreach (ListViewItem item in lvwProjects.Items) item.ImageIndex = 1;

                lvwProjects.SelectedItems[0].ImageIndex = 0;

                // The chosen item is kept in the list's Tag before SetActiveProject runs.
                lvwProjects.Tag = lvwProjects.SelectedItems[0];

                SetActiveProject();
            }
            catch
            {
            }
        }

        private void fileView1_AfterFill(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the floating preview while the menu option is checked: thumbnails and names of the
        /// drawing and its part next to the hovered item. Controls are hidden by moving them to
        /// (-1000, -1000) rather than toggling visibility.
        /// </summary>
        private void lvwDrawings_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!floatingTooltipToolStripMenuItem.Checked) return;

                if (lvwDrawings.GetItemAt(e.X, e.Y) == null)
                {
                    pictureBox2.Location = new Point(-1000, -1000);
                    pictureBox3.Location = new Point(-1000, -1000);
                    labPartFullName.Location = new Point(-1000, -1000);
                    labDrawingFullName.Location = new Point(-1000, -1000);

                    return;
                }

                // Thumbnails and names are rebuilt only when the pointer enters a different item;
                // moving within the same item only repositions them.
                if (lvwDrawings.GetItemAt(e.X, e.Y) != myLastMouseOverItem)
                {
                    myLastMouseOverItem = lvwDrawings.GetItemAt(e.X, e.Y);

                    try
                    {
                        // Dragging with the left button held flips the check of each new item the
                        // pointer passes over.
                        if (e.Button == MouseButtons.Left)
                            lvwDrawings.GetItemAt(e.X, e.Y).Checked = !lvwDrawings.GetItemAt(e.X, e.Y).Checked;

                        if (SelectedTab != tabVault)
                        {
                            // Outside the Vault tab, sub-item 0 holds the drawing path and the
                            // Tag, when set, holds the part path.
                            CreateThumbnail2(lvwDrawings.GetItemAt(e.X, e.Y).SubItems[0].Text, pictureBox2);

                            labDrawingFullName.Text = lvwDrawings.GetItemAt(e.X, e.Y).SubItems[0].Text;

                            if (lvwDrawings.GetItemAt(e.X, e.Y).Tag != null)
                            {
                                CreateThumbnail2(lvwDrawings.GetItemAt(e.X, e.Y).Tag.ToString(), pictureBox3);

                                labPartFullName.Text = lvwDrawings.GetItemAt(e.X, e.Y).Tag.ToString();
                            }
                        }
                        else
                        {
                            // On the Vault tab the Tag holds a VaultFile; both names are fetched
                            // from the document service by their file IDs.
                            PeldaRixDll.VaultFile oFile = (PeldaRixDll.VaultFile)lvwDrawings.GetItemAt(e.X, e.Y).Tag;

                            labPartFullName.Text = Vault.con.WebServiceManager.DocumentService.GetFileById(oFile.MasterFileID).Name;
                            labDrawingFullName.Text = Vault.con.WebServiceManager.DocumentService.GetFileById(oFile.DrawingFileID).Name;

                            try
                            {
                                int iFoundCount = 0;
                                PropInst oPropsParameterFile;

                                // Searches the loaded property instances for the master file and
                                // the drawing file and renders each as a thumbnail; the loop stops
                                // as soon as both are found.
                                foreach (PropInst propInst in propInstDLL)
                                {
                                    oPropsParameterFile = propInst;

                                    if (oPropsParameterFile.EntityId == oFile.MasterFileID)
                                    {
                                        pictureBox2.Image = RenderThumbnailToImage(oPropsParameterFile, pictureBox2.Width, pictureBox2.Height);
                                        iFoundCount = iFoundCount + 1;

                                    }
                                    else if (oPropsParameterFile.EntityId == oFile.DrawingFileID)
                                    {
                                        pictureBox3.Image = RenderThumbnailToImage(oPropsParameterFile, pictureBox3.Width, pictureBox3.Height);
                                        iFoundCount = iFoundCount + 1;
                                    }

                                    if (iFoundCount == 2)
                                    {
                                        iFoundCount = 0;
                                        break;
                                    }
                                }

                            }
                            catch (Exception oEx)
                            {
                                Exception ex = oEx;
                            }
                        }
                    }
                    catch
                    {
                        // If anything fails while building the preview, all four controls are
                        // moved off screen.
                        pictureBox2.Location = new Point(-1000, -1000);
                        pictureBox3.Location = new Point(-1000, -1000);
                        labPartFullName.Location = new Point(-1000, -1000);
                        labDrawingFullName.Location = new Point(-1000, -1000);
                    }
                }

                int iOffset = 0;

                // Near the bottom of the form the preview is drawn 240 pixels higher. For example,
                // with a form height of 800 and e.Y = 450, 450 + 410 = 860 exceeds 800, so the
                // picture top is 450 + 26 - 240 = 236.
                if (e.Y + 410 > Size.Height)
                {
                    iOffset = 240;

                }
                // The X position adds the splitter distance and 19 so the preview sits to the
                // right of the pointer.
                pictureBox2.Location = new Point(e.X + splitFilesTab.SplitterDistance + 19, e.Y + 26 - iOffset);


                // The drawing name sits 214 pixels below the drawing picture.
                labDrawingFullName.Location = new Point(pictureBox2.Location.X, pictureBox2.Location.Y + 214);

                // Without a Tag there is no part to show, so the part picture and name stay off
                // screen; otherwise the part picture is 190 pixels to the right and its name 190
                // pixels below.
                if (lvwDrawings.GetItemAt(e.X, e.Y).Tag == null)
                {
                    pictureBox3.Location = new Point(-1000, -1000);
                    labPartFullName.Location = new Point(-1000, -1000);
                }
                else
                {
                    pictureBox3.Location = new Point(pictureBox2.Location.X + 190, pictureBox2.Location.Y);
                    labPartFullName.Location = new Point(pictureBox2.Location.X, pictureBox2.Location.Y + 190);
                }
            }
            catch (Exception oEx)
            {
                Exception ex = oEx;
            }
        }

        /// <summary>
        /// Hides the floating preview when the pointer leaves the list, logging any error.
        /// </summary>
        private void lvwDrawings_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                pictureBox2.Location = new Point(-1000, -1000);
                pictureBox3.Location = new Point(-1000, -1000);
                labPartFullName.Location = new Point(-1000, -1000);
                labDrawingFullName.Location = new Point(-1000, -1000);
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log("MouseLeave: " + ex.ToString());
            }
        }

        private void lvwDrawings_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // In trial mode, once four items are checked, an attempt to check another is reverted
            // and a message is shown; unchecking stays allowed. For example, with 4 checked,
            // clicking a fifth leaves it unchecked.
            if (TORDARIX_Utility.bIsTrial && lvwDrawings.CheckedItems.Count >= 4)
            {
                if (e.CurrentValue == CheckState.Unchecked)
                {
                    string sTempMessage = "";

                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        sTempMessage = "Sie können in der Demoversion nur 4 Einträge markieren!";
                    }
                    else
                    {
                        sTempMessage = "\tIn demo mode you can only select 4 entries!";
                    }

                    MessageBox.Show(sTempMessage, "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    e.NewValue = CheckState.Unchecked;
                }
            }
        }

        /// <summary>
        /// Rebuilds the drawing list for the active tab; on any other tab nothing happens.
        /// </summary>
        private void trvAssembly_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SelectedTab == tabProject) RefreshDrawingList();
            else if (SelectedTab == tabVault) RefreshDrawingList2();
        }

        private void floatingTooltipToolStripMenuItem_Click(object sender, EventArgs e)
        {
            floatingTooltipToolStripMenuItem.Checked = !floatingTooltipToolStripMenuItem.Checked;
        }

        private void alleSelektierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TORDARIX_Utility.bIsTrial)
            {
                // Select all, deselect all and invert are refused in trial mode with the shared
                // trial message, so the four-entry limit cannot be bypassed.
                MessageBox.Show(this, sTrialMessageSelectFunctions, "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                foreach (ListViewItem item in lvwDrawings.Items) item.Checked = true;
            }
        }

        private void alleDeselektierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TORDARIX_Utility.bIsTrial)
            {
                MessageBox.Show(this, sTrialMessageSelectFunctions, "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                foreach (ListViewItem item in lvwDrawings.Items) item.Checked = false;
            }
        }

        private void selektionUmkehrenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (TORDARIX_Utility.bIsTrial)
            {
                MessageBox.Show(this, sTrialMessageSelectFunctions, "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                foreach (ListViewItem item in lvwDrawings.Items) item.Checked = !item.Checked;
            }
        }

        private void alleSelektierenToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Nodes[0] is the root; these handlers do nothing while no tree is loaded.
            if (trvAssembly.Nodes.Count == 0) return;
            // AfterCheck is detached so checking many nodes does not refill the drawing list once
            // per node; it is reattached and called once at the end.
            trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

            // The root is always checked; the checking then spreads down from the selected node if
            // there is one, otherwise from the root's children.
            trvAssembly.Nodes[0].Checked = true;

            if (trvAssembly.SelectedNode != null)
            {
                trvAssembly.SelectedNode.Checked = true;
                CheckAllNodes(trvAssembly.SelectedNode.Nodes);
            }
            else
            {
                CheckAllNodes(trvAssembly.Nodes[0].Nodes);
            }

            trvAssembly.AfterCheck += trvAssembly_AfterCheck;
            trvAssembly_AfterCheck(null, null);
        }

        private void alleDeselektierenToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (trvAssembly.Nodes.Count == 0) return;
            // Same pattern as select all: the root is always unchecked, then the selected branch
            // or the whole tree below the root.
            trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

            trvAssembly.Nodes[0].Checked = false;

            if (trvAssembly.SelectedNode != null)
            {
                trvAssembly.SelectedNode.Checked = false;
                UnCheckAllNodes(trvAssembly.SelectedNode.Nodes);
            }
            else
            {
                UnCheckAllNodes(trvAssembly.Nodes[0].Nodes);
            }

            trvAssembly.AfterCheck += trvAssembly_AfterCheck;
            trvAssembly_AfterCheck(null, null);
        }

        private void selektionUmkehrenToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (trvAssembly.Nodes.Count == 0) return;
            trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

            // The root is always inverted first, which is why the selected node is skipped below
            // when it is the root.
            trvAssembly.Nodes[0].Checked = !trvAssembly.Nodes[0].Checked;

            if (trvAssembly.SelectedNode != null)
            {
                // The selected node and its children are inverted; the root was inverted above.
                if (trvAssembly.SelectedNode != trvAssembly.Nodes[0]) trvAssembly.SelectedNode.Checked = !trvAssembly.SelectedNode.Checked;
                InvertAllNodes(trvAssembly.SelectedNode.Nodes);
            }
            else
            {
                InvertAllNodes(trvAssembly.Nodes[0].Nodes);
            }

            trvAssembly.AfterCheck += trvAssembly_AfterCheck;
            trvAssembly_AfterCheck(null, null);
        }

        private void cmdAbort_Click(object sender, EventArgs e)
        {
            // Stops the background threads, then hides the abort-search button.
            StopThreads();
            cmdAbortSearch.Visible = false;
        }

        private void cmdRefresh_Click(object sender, EventArgs e)
        {
            // Running threads are stopped before the files tab is refilled.
            StopThreads();
            RefreshTabFiles();
        }

        private void cmdRefreshVault_Click(object sender, EventArgs e)
        {
            // The button's image tells which action applies: with image 5 a refresh starts, with
            // any other image the running drawing-list thread is aborted.
            if (cmdRefreshVault.ImageIndex == 5)
            {
                RefreshButtonClick();
            }
            else
            {
                if (tRefreshDrawingList.IsAlive) tRefreshDrawingList.Abort();
            }
        }

        private void chkVaultSelection_CheckedChanged(object sender, EventArgs e)
        {
            // Switching the Vault selection mode clears every check in the tree. AfterCheck stays
            // attached here, so each node that changes state raises it.
            if (trvAssembly.Nodes.Count > 0)
            {
                trvAssembly.Nodes[0].Checked = false;
                UnCheckAllNodes(trvAssembly.Nodes[0].Nodes);
            }
        }

        private void lvwFiles_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            try
            {
                // When the selection is cleared, SelectedItems is empty, the index throws and is
                // swallowed, so the last remembered assembly stays as it was.
                AppSettings.LastSelectedVaultAssembly = lvwFiles.SelectedItems[0].Text;
            }
            catch
            {
            }
        }
    }
}
