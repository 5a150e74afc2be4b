/*
 * Handles the finished-jobs list and its context menu, and the Vault side of the main form: login
 * and logout, a folder tree that loads as it is opened, file lists and an assembly dependency
 * tree. Folder nodes get a "dummy" child so that expanding them raises BeforeExpand, where
 * BuildTreeDLL fetches the real sub-folders and FillFilesDLL lists the folder's files unless a
 * saved path is still being walked. A saved folder path is restored by splitting it into
 * sLastSelectedVaultFolder and consuming one name per expansion, with bSelectingNode telling
 * BeforeExpand whether a child matched. The assembly tree is filled through Invoke so it can be
 * built off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PeldaRixDll;
using TORDARIX_Explorer;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Library;


namespace PeldaRix
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// The Vault login flags: each login branch passes its own value, and the two differ only
        /// in how the user is authenticated.
        /// </summary>
        private const AuthenticationFlags LoginFlagsWindowsAuth = AuthenticationFlags.WindowsAuthentication | AuthenticationFlags.UserAuthentication;
        private const AuthenticationFlags LoginFlagsUserAuth = AuthenticationFlags.UserAuthentication;

        #region Menu
        /// <summary>
        /// Sets the menu to match the list at the moment it opens: open folder, show report and
        /// delete selected need a selected row, and delete all needs any row.
        /// openJobFolderToolStripMenuItem_Click can therefore rely on SelectedItems[0] existing.
        /// </summary>
        private void ctxOpenJobFolder_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (lvwFinishedJobs.SelectedItems.Count > 0)
            {
                openJobFolderToolStripMenuItem.Enabled = true;
                showJobReportToolStripMenuItem.Enabled = true;
                deleteSelectedItemToolStripMenuItem.Enabled = true;
            }
            else
            {
                openJobFolderToolStripMenuItem.Enabled = false;
                showJobReportToolStripMenuItem.Enabled = false;
                deleteSelectedItemToolStripMenuItem.Enabled = false;
            }
            if (lvwFinishedJobs.Items.Count > 0) deleteAllItemsToolStripMenuItem.Enabled = true;
            else deleteAllItemsToolStripMenuItem.Enabled = false;
        }
        private void openJobFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts Explorer on the target directory of the first selected row's JobLog. If
                // the Tag is not a JobLog, the cast gives null and the resulting exception lands
                // in the catch below.
                Process oProcess = new Process {StartInfo = {FileName = "explorer.exe", Arguments = Convert.ToString((lvwFinishedJobs.SelectedItems[0].Tag as JobLog).FinishedJob.TargetDirectory)}};
                oProcess.Start();
            }
            catch (Exception ex)
            {
                // Any failure is shown in full as a warning, captioned with the localized
                // "PlotCaption" string.
                MessageBox.Show(ex.ToString(), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        private void showJobReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowJobViewer();
        }
        private void deleteSelectedItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the rows are removed from the list view; this handler does not touch the log
            // folders that the viewer reads.
            foreach(ListViewItem lvwItem in lvwFinishedJobs.SelectedItems)
                lvwFinishedJobs.Items.Remove(lvwItem);
        }
        private void deleteAllItemsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lvwFinishedJobs.Items.Clear();
        }
        private void cmdJobViewer_Click(object sender, EventArgs e)
        {
            ShowJobViewer();
        }
        /// <summary>
        /// Opens the job viewer modally on the JobLogs and FailedJobs folders under the server
        /// exchange folder. It is handed the first selected row's text, else the first row's text,
        /// else an empty string when the list is empty.
        /// </summary>
        private void ShowJobViewer(string sShowItem = "")
        {
            try
            {
                string item = lvwFinishedJobs.SelectedItems.Count > 0
                    ? lvwFinishedJobs.SelectedItems[0].Text
                    : lvwFinishedJobs.Items.Count > 0 
                    ? lvwFinishedJobs.Items[0].Text : "";
                // Passed to the viewer as its limit for finished-job logs.
                const int finishedJobsLogLimit = 50;
                Form oJobView = new PeldaRix_JobViewer.frmMain(Path.Combine(_serverExchangeFolder, "JobLogs"), Path.Combine(_serverExchangeFolder, "FailedJobs"), item, this, finishedJobsLogLimit)
                {ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent};

                // ShowDialog with this form as owner blocks here until the viewer closes. Any
                // error while building or showing the viewer is reported as a plain message.
                oJobView.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion
        #region Vault
        #region Login
        /// <summary>
        /// The button's caption doubles as the connection state: "Login" means disconnected, so a
        /// click connects. Any other caption, set to "Logout" on success, makes the click
        /// disconnect.
        /// </summary>
        private void cmdLogIn_Click(object sender, EventArgs e)
        {
            if (cmdLogIn.Text == "Login")
            {
                // Shows the connecting icon and a German or English status. Refresh repaints the
                // form now, because the login below runs on the UI thread and holds it until it
                // returns.
                cmdLogIn.Image = imageListStatus.Images[(int)Status.Connecting];
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    tspLabel1.Text = "Verbinde...";
                }
                else
                {
                    tspLabel1.Text = "Connecting...";
                }

                Refresh();
                // The form's login data is saved before connecting, so it is kept even when the
                // login then fails.
                SaveLogInData();
                // On a rejected or failed login, resetVaultLogin puts the form back into the
                // disconnected state.
                if (ConnectToVaultDLL())
                {
                    try
                    {
                        // This BeginUpdate is balanced by the EndUpdate in the finally of the
                        // second try below, which runs whatever the first try does.
                        trvFolders.BeginUpdate();
                        // Builds an access record from the form (the Windows-authentication form
                        // leaves out user and password) only to find the matching saved accounts
                        // through equals.
                        FX64VaultAccess currentVaultAcc = chkWinAuth.Checked ? new FX64VaultAccess(cmbServer.Text, cmbVault.Text, chkAutoLogin.Checked) : new FX64VaultAccess(cmbServer.Text, txtUser.Text, txtPassword.Text, cmbVault.Text, chkAutoLogin.Checked);
                        if (TORDARIX_Utility.VaultLoginList != null)
                        {
                            foreach (FX64VaultAccess accountToCheck in TORDARIX_Utility.VaultLoginList.LogInList)
                            {
                                if (accountToCheck.equals(currentVaultAcc))
                                {
                                    if (accountToCheck.LastSelectedPath != null && accountToCheck.LastSelectedPath != "")
                                    {
                                        // The saved path is split on backslashes into one folder
                                        // name per tree level: "Root\A\B" appends "Root", "A" and
                                        // "B". GetFolders_DLL drops the first name, and each
                                        // expansion in trvFolders_BeforeExpand consumes the next.
                                        // Every matching saved account appends its names.
                                        string[] sLastSelectedVaultFolderSplit = accountToCheck.LastSelectedPath.Split(new[] { "\\" }, StringSplitOptions.None);
                                        foreach (var folder in sLastSelectedVaultFolderSplit)
                                        {
                                            sLastSelectedVaultFolder.Add(folder);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            TORDARIX_Utility.Log("mySettings.VaultLoginList is null!");
                        }
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log(ex.ToString());
                    }

                    try
                    {
                        // GetFolders_DLL logs its own failures, so the connected state below is
                        // set even when the tree stays empty. The saved folder is restored inside
                        // this call.
                        GetFolders_DLL();
                        
                        cmdLogIn.Text = "Logout";
                        chkWinAuth.Enabled = false;
                        txtUser.Enabled = false;
                        txtPassword.Enabled = false;
                        cmbServer.Enabled = false;
                        cmbVault.Enabled = false;
                        cmdLogIn.Image = imageListStatus.Images[(int)Status.Connected];
                        trvFolders.Enabled = true;
                        lvwFiles.Enabled = true;
                        trvFolders.BackColor = SystemColors.Window;
                        
                        if (TORDARIX_Utility.Language == "Deutsch")
                        {
                            tspLabel1.Text = "Verbunden";
                        }
                        else
                        {
                            tspLabel1.Text = "Connected";
                        }
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log(ex.ToString());
                    }
                    finally
                    {
                        trvFolders.EndUpdate();
                    }
                }
                else
                {
                    resetVaultLogin();
                }

                // Expanding the root and every first-level folder shows two levels after login. A
                // node expanded for the first time raises BeforeExpand, which fetches its
                // sub-folders from the server.
                if (trvFolders.Nodes != null && trvFolders.Nodes.Count > 0)
                {
                    trvFolders.BeginUpdate();
                    trvFolders.Nodes[0].Expand();
                    TreeNode restoredNode = trvFolders.SelectedNode;
                    foreach (TreeNode node in trvFolders.Nodes[0].Nodes)
                    {
                        node.Expand();
                    }
                    // Each expansion selects and lists its folder; the restored folder is selected and listed again.
                    if (restoredNode != null && trvFolders.SelectedNode != restoredNode)
                    {
                        trvFolders.SelectedNode = restoredNode;
                        FillFilesDLL((Autodesk.Connectivity.WebServices.Folder)restoredNode.Tag);
                    }
                    trvFolders.EndUpdate();
                }
            }
            else
            {
                try
                {
                    // Logout errors are ignored, so a failed logout still leads to the
                    // disconnected state below.
                    Vault.Logout();
                }
                catch
                {
                    // ignored
                }
                // The selected folder path is saved before the tree is cleared. The rest of this
                // branch sets the same state as resetVaultLogin.
                SaveSelectedVaultPath();
                trvAssembly.Nodes.Clear();
                cmdLogIn.Text = "Login";
                chkWinAuth.Enabled = true;
                txtUser.Enabled = txtPassword.Enabled = !chkWinAuth.Checked;
                cmbServer.Enabled = true;
                cmbVault.Enabled = true;
                trvFolders.Nodes.Clear();
                lvwFiles.Items.Clear();
                cmdLogIn.Image = imageListStatus.Images[(int)Status.NotConnected];
                timerStatus.Enabled = true;
                trvFolders.Enabled = false;
                lvwFiles.Enabled = false;
                trvFolders.BackColor = SystemColors.Control;
                
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    tspLabel1.Text = "Verbindung getrennt";
                }
                else
                {
                    tspLabel1.Text = "Disconnected";
                }
            }
        }
        /// <summary>
        /// Returns the controls to the disconnected state without logging out. The login fields
        /// become editable again, with user and password editable only when Windows authentication
        /// is off, and the folder tree, file list and assembly tree are emptied and disabled.
        /// </summary>
        private void resetVaultLogin()
        {
            trvAssembly.Nodes.Clear();
            cmdLogIn.Text = "Login";
            chkWinAuth.Enabled = true;
            txtUser.Enabled = txtPassword.Enabled = !chkWinAuth.Checked;
            cmbServer.Enabled = true;
            cmbVault.Enabled = true;
            trvFolders.Nodes.Clear();
            lvwFiles.Items.Clear();
            cmdLogIn.Image = imageListStatus.Images[(int)Status.NotConnected];
            timerStatus.Enabled = true;
            trvFolders.Enabled = false;
            lvwFiles.Enabled = false;
            trvFolders.BackColor = SystemColors.Control;
            
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                tspLabel1.Text = "Verbindung getrennt";
            }
            else
            {
                tspLabel1.Text = "Disconnected";
            }
        }
        /// <summary>
        /// Returns true when any saved account equals objToCompare; the loop scans the whole list
        /// and does not stop at a match. VaultLoginList must not be null here, since there is no
        /// check like the one in cmdLogIn_Click.
        /// </summary>
        private bool checkVaultConnectionList(FX64VaultAccess objToCompare)
        {
            bool functionReturnValue = false;
            foreach (FX64VaultAccess acc in TORDARIX_Utility.VaultLoginList.LogInList)
            {
                if (acc.equals(objToCompare))
                {
                    functionReturnValue = true;
                }
            }
            return functionReturnValue;
        }
        #endregion
        #region Draw Tree
        /// <summary>
        /// cmbServer.Tag must hold the saved login list. The fields are filled from each entry
        /// whose server address equals the combo text, so when several entries match, the last one
        /// wins. A missing or wrong Tag raises an exception that is swallowed, and the fields stay
        /// as they were.
        /// </summary>
        private void cmbServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                FX64VaultLoginList myVaultList = (FX64VaultLoginList)cmbServer.Tag;
                foreach (FX64VaultAccess accessToServer in myVaultList.LogInList)
                {
                    if (cmbServer.Text == accessToServer.ServerAdress)
                    {
                        txtUser.Text = accessToServer.UserName;
                        txtPassword.Text = accessToServer.Password;
                        cmbVault.Text = accessToServer.Vault;
                        chkWinAuth.Checked = accessToServer.WindowsAuthentication;
                        chkAutoLogin.Checked = accessToServer.AutoLogin;
                    }
                }
            }
            catch { }
        }
        private void trvFolders_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Any click on a folder node lists that folder's files, using the Vault Folder kept in
            // the node's Tag.
            FillFilesDLL((Autodesk.Connectivity.WebServices.Folder)e.Node.Tag);
        }
        /// <summary>
        /// Runs before a node opens and replaces its children with the server's sub-folders. While
        /// a saved path remains in sLastSelectedVaultFolder, it expands the child named by the
        /// path's next entry, which re-enters this handler once per level.
        /// </summary>
        private void trvFolders_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            if (bSelectingNode) return;

            TORDARIX_Utility.Log("trvFolders_BeforeExpand: \t\t" + e.Node.Text);
            bSelectingNode = false;
            // Removing the dummy or previously loaded children means every expansion reloads the
            // sub-folders from the server.
            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

            // BuildTreeDLL leaves bSelectingNode true and selects e.Node, so the loop below
            // searches e.Node's newly added children.
            BuildTreeDLL((Autodesk.Connectivity.WebServices.Folder)e.Node.Tag, e.Node);

            try
            {
                if (sLastSelectedVaultFolder.Count > 0)
                {
                    // For example, with "A" and "B" left, the child named "A" is found and "A" is
                    // removed. Expanding that child then re-enters this handler to look for "B".
                    foreach (TreeNode node in trvFolders.SelectedNode.Nodes)
                    {
                        if (node.Text == sLastSelectedVaultFolder[0])
                        {
                            Debug.Print("LastSelected: \t\t" + node.Text);
                            try
                            {
                                try
                                {
                                    sLastSelectedVaultFolder.Remove(sLastSelectedVaultFolder[0]);
                                }
                                catch { }
                                // Clearing the flag marks that a match was found, for the check
                                // after the loop. It also lets the nested expansion get past the
                                // guard at the top of this handler.
                                bSelectingNode = false;
                                // A folder without sub-folders gets a dummy child, so that
                                // expanding it raises BeforeExpand and lists its files.
                                if (node.Nodes.Count == 0) node.Nodes.Add("dummy");
                                node.Expand();
                            }
                            catch { }
                        }
                    }
                    // No child has the saved name (the folder is gone): the walk ends at this folder,
                    // which is listed as the walk's last folder is.
                    if (bSelectingNode)
                    {
                        sLastSelectedVaultFolder.Clear();
                        bSelectingNode = false;
                        FillFilesDLL((Autodesk.Connectivity.WebServices.Folder)e.Node.Tag);
                    }
                }
                else
                {
                    // With no saved path left, the flag set by BuildTreeDLL is cleared so that
                    // later expansions are handled.
                    bSelectingNode = false;
                }
            }
            catch
            {
            }

        }
        #endregion
        /// <summary>
        /// Reads the root folder and adds it as the only top-level node, with a dummy child. When a
        /// saved path exists, it starts restoring that path by expanding the root; otherwise
        /// cmdLogIn_Click expands the root afterwards.
        /// </summary>
        private void GetFolders_DLL()
        {
            try
            {
                TORDARIX_Utility.Log("VaultDLL.ServiceManager.DocumentService.GetFolderRoot() before");
                Autodesk.Connectivity.WebServices.Folder oRoot = Vault.con.WebServiceManager.DocumentService.GetFolderRoot();
                TORDARIX_Utility.Log("oRoot: " + oRoot.Name);

                TreeNode oRootNode = new TreeNode
                {
                    Text = oRoot.Name,
                    Tag = oRoot,
                    SelectedImageIndex = (int) VaultFolderTypes.FolderOpen,
                    ImageIndex = (int) VaultFolderTypes.FolderOpen
                };
                trvFolders.Nodes.Add(oRootNode);
                TORDARIX_Utility.Log("trvFolders.Nodes.Add(oNode): " + oRootNode.Text);
                // The dummy child gives the root an expander and makes its first expansion raise
                // trvFolders_BeforeExpand, which swaps in the real sub-folders.
                oRootNode.Nodes.Add("dummy");
                TORDARIX_Utility.Log("oNode.Nodes.Add(dummy)");
                if (sLastSelectedVaultFolder != null)
                {
                    if (sLastSelectedVaultFolder.Count > 0)
                    {
                        TORDARIX_Utility.Log("sLastSelectedVaultFolder.Count > 0");
                        // The first saved name is taken as the root and dropped without matching.
                        // The remaining names are matched one level down per expansion.
                        sLastSelectedVaultFolder.Remove(sLastSelectedVaultFolder[0]);
                        // The root is selected while bSelectingNode is set, and the flag is
                        // cleared afterwards, so the expansion that follows passes the
                        // BeforeExpand guard.
                        bSelectingNode = true;
                        trvFolders.SelectedNode = trvFolders.Nodes[0];
                        bSelectingNode = false;
                        TORDARIX_Utility.Log("trvFolders.Nodes[0].Expand() before");
                        trvFolders.Nodes[0].Expand();
                        TORDARIX_Utility.Log("trvFolders.Nodes[0].Expand() after");
                    }
                }
                else
                {
                    TORDARIX_Utility.Log("sLastSelectedVaultFolder is null!");
                }
            }
            catch (Exception ex)
            {
                
                TORDARIX_Utility.Log(ex.ToString());
            }
        }
        /// <summary>
        /// new approach with vault known functionality from DLL
        /// </summary>
        /// <returns>true if successful, false if not</returns>

        private bool ConnectToVaultDLL()
        {
            try
            {                
                // Validation runs before any server call. A user name is required only without
                // Windows authentication, while a server and a vault are always required; each
                // failure shows a German or English message and returns false.
                if (!chkWinAuth.Checked)
                {
                    if (txtUser.Text == "")
                    {
                        if (TORDARIX_Utility.Language == "Deutsch")
                        {
                            MessageBox.Show("Benutzername darf nicht leer sein!", "Leerer Benutzername", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show("Username may not be empty!", "Emtpy Username", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
                if (cmbServer.Text == "")
                {
                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        MessageBox.Show("Server darf nicht leer sein!", "Fehlender Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Server may not be empty!", "Missing Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                if (cmbVault.Text == "")
                {
                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        MessageBox.Show("Vault darf nicht leer sein!", "Fehlendes Vault", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show("Vault may not be empty!", "Missing Vault", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }

                // Both branches pass the typed user and password; only the flags differ. A null
                // result counts as a failed login.
                var credentials =
                    chkWinAuth.Checked
                        ? Vault.Login(txtUser.Text, txtPassword.Text, cmbServer.Text, cmbVault.Text, LoginFlagsWindowsAuth)
                        : Vault.Login(txtUser.Text, txtPassword.Text, cmbServer.Text, cmbVault.Text, LoginFlagsUserAuth);
                if (credentials is null)
                {
                    TORDARIX_Utility.Log("VaultDLL.ConnectToVault failed");
                    return false;
                }
                TORDARIX_Utility.Log("VaultDLL.ConnectToVault successful");
                return true;
            }
            catch (Exception ex)
            {
                // The message text comes from ExceptionParser when it can produce one, otherwise
                // from the full exception, and the box is owned by this form.
                string message = "";
                try
                {
                    message = ExceptionParser.GetMessage(ex);
                }
                catch
                {
                    message = ex.ToString();
                }
                MessageBox.Show(this, message, "PeldaRix Vault Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                cmdLogIn.Image = imageListStatus.Images[(int)Status.NotConnected];
                return false;
            }
            finally
            {
                // The finally runs on every exit, the early validation returns included, so the
                // progress bar is left hidden in block style.
                tspProgressBar1.Style = ProgressBarStyle.Blocks;
                tspProgressBar1.Visible = false;
            }
        }
        /// <summary>
        /// Adds one node per sub-folder of argParentFolder under argParentNode, giving library
        /// folders their own icon. It then selects argParentNode and, unless a saved path is still
        /// being walked, lists that folder's files.
        /// </summary>
        private void BuildTreeDLL(Autodesk.Connectivity.WebServices.Folder argParentFolder, TreeNode argParentNode)
        {
            try
            {
                TORDARIX_Utility.Log("BuildTreeDLL");
                TORDARIX_Utility.Log("_vault11.DocService.GetFoldersByParentId(" + argParentFolder.Id.ToString() + ", false)");
                Autodesk.Connectivity.WebServices.Folder[] oFolders = null;
                // If the document service is missing or the call fails, no child nodes are added,
                // but the finally still selects the node and lists its files.
                if (Vault.con.WebServiceManager.DocumentService != null)
                {
                    oFolders = Vault.con.WebServiceManager.DocumentService.GetFoldersByParentId(argParentFolder.Id, false);
                }
                else
                {
                    TORDARIX_Utility.Log("VaultDLL.ServiceManager.DocumentService is null!");
                }
                
                if (oFolders != null) TORDARIX_Utility.Log("Folders Count:" + oFolders.Length);
                else TORDARIX_Utility.Log("oFolders is null!");
                
                TreeNode oNode;
                if ((oFolders != null && oFolders.Length > 0))
                {
                    foreach (Autodesk.Connectivity.WebServices.Folder oFolder in oFolders)
                    {
                        oNode = new TreeNode();
                        oNode.Text = oFolder.Name;
                        TORDARIX_Utility.Log("Folder Name:" + oFolder.Name);
                        oNode.Tag = oFolder;
                        if (oFolder.IsLib)
                        {
                            oNode.ImageIndex = (int)VaultFolderTypes.FolderLib;
                            oNode.SelectedImageIndex = (int)VaultFolderTypes.FolderLib;
                        }
                        else
                        {
                            oNode.ImageIndex = (int)VaultFolderTypes.FolderClosed;
                            oNode.SelectedImageIndex = (int)VaultFolderTypes.FolderClosed;
                        }

                        try
                        {
                            // Each child folder costs one more server call to probe for
                            // sub-folders; a non-null result gives it a dummy child and so an
                            // expander. A failed probe is logged, and the child is still added
                            // without an expander.
                            if (Vault.con.WebServiceManager.DocumentService.GetFoldersByParentId(oFolder.Id, false) != null) oNode.Nodes.Add("dummy");
                        }
                        catch (Exception ex)
                        {
                            TORDARIX_Utility.Log(ex.ToString());
                        }

                        argParentNode.Nodes.Add(oNode);
                    }
                }
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log(ex.ToString());
            }
            finally
            {
                // Leaving bSelectingNode true tells trvFolders_BeforeExpand that no saved-path
                // match has been found yet; a match or an empty path clears it there.
                bSelectingNode = true;
                trvFolders.SelectedNode = argParentNode;
                trvFolders.Refresh();
                try
                {
                    // While names remain in sLastSelectedVaultFolder, the folder is only passed
                    // through. Only the walk's last folder, or a folder opened normally, gets its
                    // files listed.
                    if (sLastSelectedVaultFolder.Count == 0)
                    {
                        FillFilesDLL((Autodesk.Connectivity.WebServices.Folder)argParentNode.Tag);
                    }
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Lists the latest files of argParentFolder, keeping only names ending in "iam" or "ipt"
        /// and optionally narrowed by filter. The columns are version, user, date and a yes/no
        /// flag, and lvwFiles.Tag records the folder listed.
        /// </summary>
        private void FillFilesDLL(Autodesk.Connectivity.WebServices.Folder argParentFolder, string filter = "")
        {
            TORDARIX_Utility.Log("private void FillFilesDLL (Autodesk.Connectivity.WebServices.Folder argParentFolder, string filter = '')");
            lvwFiles.Tag = argParentFolder;
            lvwFiles.Items.Clear();
            lvwFiles.Groups.Clear();
            Autodesk.Connectivity.WebServices.File[] oFiles = null;
            try
            {
                // A failed call is swallowed and leaves the list empty, since it was cleared
                // above.
                oFiles = Vault.con.WebServiceManager.DocumentService.GetLatestFilesByFolderId(argParentFolder.Id, true);
            }
            catch { }
            // j counts every file examined, filtered ones included, and only numbers the log
            // lines.
            int j = 0;
            if (oFiles != null && oFiles.Length > 0)
            {
                TORDARIX_Utility.Log("oFiles.Length: " + oFiles.Length.ToString());
                ListViewItem tmpListItem = null;
                List<ListViewItem> listToAdd = new List<ListViewItem>();
                foreach (Autodesk.Connectivity.WebServices.File oFile in oFiles)
                {
                    try
                    {
                        try
                        {
                            TORDARIX_Utility.Log("File[" + j + "] " + oFile.Name + " (id:" + oFile.Id + ")");
                        }
                        catch
                        {
                            TORDARIX_Utility.Log("Failed to obtain File.Name / File.Id !!!");
                        }
                        // A blank or whitespace-only filter shows everything. Otherwise the
                        // untrimmed filter must occur in the name, ignoring case: "bolt" keeps
                        // "M8_Bolt.ipt".
                        if (filter.Trim() != "" && !oFile.Name.ToLower().Contains(filter.ToLower())) continue;
                        // The test uses the last three letters, ignoring case: "Frame.IAM" is kept
                        // and "Frame.idw" is skipped.
                        if (oFile.Name.ToLower().EndsWith("iam") || oFile.Name.ToLower().EndsWith("ipt"))
                        {
                            tmpListItem = new ListViewItem(oFile.Name);
                            tmpListItem.ImageIndex = GetImageIndex(oFile.Name);
                            tmpListItem.Tag = oFile;
                            tmpListItem.SubItems.Add(oFile.VerNum.ToString());
                            // Locked takes precedence over checked out. A locked file shows
                            // creator, check-in date and yes in bold green; a checked-out one
                            // shows creator, the text "checked out" and no in bold dark blue; any
                            // other file shows creator, check-in date and no in gray.
                            if (oFile.Locked)
                            {
                                if (oFile.Locked)
                                {
                                    tmpListItem.SubItems.Add(oFile.CreateUserName);
                                    tmpListItem.SubItems.Add(oFile.CkInDate.ToShortDateString() + " " + oFile.CkInDate.ToShortTimeString());
                                    tmpListItem.SubItems.Add(_yesString);
                                    tmpListItem.ForeColor = Color.Green;
                                    tmpListItem.Font = new Font(tmpListItem.Font, FontStyle.Bold);
                                }
                            }
                            else
                            {
                                if (oFile.CheckedOut) 
                                {
                                    tmpListItem.SubItems.Add(oFile.CreateUserName);
                                    tmpListItem.SubItems.Add("checked out");  
                                    tmpListItem.SubItems.Add(_noString);
                                    tmpListItem.ForeColor = Color.DarkBlue;
                                    tmpListItem.Font = new Font(tmpListItem.Font, FontStyle.Bold);
                                }
                                else
                                {
                                    tmpListItem.SubItems.Add(oFile.CreateUserName);
                                    tmpListItem.SubItems.Add(oFile.CkInDate.ToShortDateString() + " " + oFile.CkInDate.ToShortTimeString());
                                    tmpListItem.SubItems.Add(_noString);
                                    tmpListItem.ForeColor = Color.DimGray;
                                }
                            }
                            // The item is added only after all its columns are set, so a file that
                            // throws partway through is logged and left out.
                            listToAdd.Add(tmpListItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log(ex.ToString());
                    }
                    j += 1;
                }
                // All items are added in one AddRange call rather than one Add per file.
                lvwFiles.Items.AddRange(listToAdd.ToArray());
            }
        }

        /// <summary>
        /// This shows a given file set, such as search results, and clears the folder selection. A
        /// null or empty array leaves the current list untouched. The columns are the folder
        /// listing's: user, date, then yes/no.
        /// </summary>
        internal void FillFilesDLL(Autodesk.Connectivity.WebServices.File[] oFiles)
        {
            TORDARIX_Utility.Log("internal void FillFilesDLL(Autodesk.Connectivity.WebServices.File[] oFiles)");            
            if (oFiles == null || oFiles.Length == 0)
                return;
            // lvwFiles.Tag is not changed here, so it still holds the folder that was listed last.
            trvFolders.SelectedNode = null;
            lvwFiles.Items.Clear();
            lvwFiles.Groups.Clear();
            if (oFiles != null && oFiles.Length > 0)
            {
                ListViewItem tmpListItem = null;
                List<ListViewItem> listToAdd = new List<ListViewItem>();
                foreach (Autodesk.Connectivity.WebServices.File oFile in oFiles)
                {
                    try
                    {
                        try
                        {
                            TORDARIX_Utility.Log("File " + oFile.Name + " (id:" + oFile.Id + ")");
                        }
                        catch
                        {
                            TORDARIX_Utility.Log("Failed to obtain File.Name / File.Id !!!");
                        }

                        if (oFile.Name.ToLower().EndsWith("iam") || oFile.Name.ToLower().EndsWith("ipt"))
                        {
                            tmpListItem = new ListViewItem(oFile.Name);
                            tmpListItem.ImageIndex = GetImageIndex(oFile.Name);
                            tmpListItem.Tag = oFile;
                            tmpListItem.SubItems.Add(oFile.VerNum.ToString());
                            // A locked file shows its creator and check-in date, a checked-out one
                            // its checkout user; locked takes precedence, as in the folder listing.
                            if (oFile.CheckedOut || oFile.Locked)
                            {
                                if (oFile.Locked)
                                {
                                    tmpListItem.SubItems.Add(oFile.CreateUserName);
                                    tmpListItem.SubItems.Add(oFile.CkInDate.ToShortDateString() + " " +
                                                             oFile.CkInDate.ToShortTimeString());
                                    tmpListItem.ForeColor = Color.Green;
                                    tmpListItem.Font = new Font(tmpListItem.Font, FontStyle.Bold);
                                }
                                else if (oFile.CheckedOut)
                                {
                                    // Finding the checkout user's name costs one admin call per
                                    // checked-out file, and the date column shows the file's
                                    // create date. Without a connection, the item gets no user or
                                    // date column, only version and yes.
                                    if (Vault.con != null)
                                    {
                                        User checkoutUser =
                                            Vault.con.WebServiceManager.AdminService.GetUserByUserId(
                                                oFile.CkOutUserId);
                                        tmpListItem.SubItems.Add(checkoutUser.Name);
                                        tmpListItem.SubItems.Add(oFile.CreateDate.ToShortDateString() + " " + oFile.CreateDate.ToShortTimeString());
                                        tmpListItem.ForeColor = Color.DarkBlue;
                                        tmpListItem.Font = new Font(tmpListItem.Font, FontStyle.Bold);
                                    }
                                }
                                // Here the flag is yes for both locked and checked-out files.
                                tmpListItem.SubItems.Add(_yesString);
                            }
                            else
                            {
                                tmpListItem.SubItems.Add(oFile.CreateUserName);
                                tmpListItem.SubItems.Add(oFile.CkInDate.ToShortDateString() + " " + oFile.CkInDate.ToShortTimeString());
                                tmpListItem.SubItems.Add(_noString);
                                tmpListItem.ForeColor = Color.DimGray;
                            }
                            listToAdd.Add(tmpListItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log(ex.ToString());
                    }
                }
                lvwFiles.Items.AddRange(listToAdd.ToArray());
            }
        }
        /// <summary>
        /// Picks the icon from the last three characters of the name, lowercased: "Base.IPT" gives
        /// AssemblyIpt and "Notes.txt" gives AssemblyGeneric. Names shorter than three characters
        /// make Substring throw.
        /// </summary>
        private int GetImageIndex(string argFileName)
        {

            string sFileExtension = argFileName.Substring(argFileName.Length - 3, 3).ToLower();

            switch (sFileExtension)
            {
                case "ipt":
                    return (int)VaultFolderTypes.AssemblyIpt;
                case "iam":
                    return (int)VaultFolderTypes.AssemblyIam;
                case "idw":
                    return (int)VaultFolderTypes.AssemblyIdw;
                case "ipn":
                    return (int)VaultFolderTypes.AssemblyIpn;
                default:
                    return (int)VaultFolderTypes.AssemblyGeneric;
            }
        }
        /// <summary>
        /// Builds trvAssembly from the files in oAsmFileDLLs: one checked root node per file, with
        /// its dependencies below it, read from the server and descended by GetSubComponentsDLL.
        /// Every control access goes through Invoke, which runs the delegate on the UI thread and
        /// waits for it, so this method can run on a worker thread.
        /// </summary>
        private void GetAssemblyComponentsDLL()
        {
            try
            {
                DelegateSwitchTreeViewUpdate d = SwitchTreeViewUpdate;
                // Switching the tree update on here is undone by switching it off in the finally.
                Invoke(d, trvAssembly, true);
                foreach (Autodesk.Connectivity.WebServices.File file in oAsmFileDLLs)
                {
                    try
                    {
                        TreeNode rootNode = new TreeNode(file.Name);
                        rootNode.SelectedImageIndex = rootNode.ImageIndex = GetImageIndex(file.Name);
                        rootNode.Tag = file;
                        rootNode.Checked = true;
                        DelegateSetProgressBarStyle d3 = SetProgressBarStyle;
                        Invoke(d3, tspProgressBar1, ProgressBarStyle.Marquee);
                        DelegateProgressBarVisible d2 = ProgressBarVisible;
                        Invoke(d2, tspProgressBar1, true);
                        DelegateAddNodeToTree d4 = AddNodeToTree;
                        Invoke(d4, trvAssembly, rootNode);
                        // Asks only for the file's dependency children, with parent association
                        // type None. One id goes in, so element 0 is its association set. A
                        // failing file is logged, and the next file is still processed.
                        GetSubComponentsDLL(Vault.con.WebServiceManager.DocumentService.GetFileAssociationsByIds(new long[]
                            {
                                file.Id
                            }, FileAssociationTypeEnum.None, false, FileAssociationTypeEnum.Dependency, false, false,
                            true)[0], rootNode);
                    }
                    catch(Exception ex)
                    {
                        PeldaRixDll.Log.Write("Unexpected Exception in GetAssemblyComponentsDLL:" + ex);
                    }
                }
                // The whole tree is expanded once, after all files have been added.
                DelegateExpandAllNodes d7 = ExpandAllNodes;
                Invoke(d7, trvAssembly);
            }
            catch
            {
            }
            finally
            {
                // The finally undoes the build state on every exit: it shows the first node,
                // switches the tree update back, resets and hides the progress bar, and sets the
                // final status text.
                DelegateNodeEnsureVisible d5 = NodeEnsureVisible;
                Invoke(d5, trvAssembly.Nodes[0]);
                DelegateSwitchTreeViewUpdate d4 = SwitchTreeViewUpdate;
                Invoke(d4, trvAssembly, false);
                DelegateSetProgressBarStyle d3 = SetProgressBarStyle;
                Invoke(d3, tspProgressBar1, ProgressBarStyle.Blocks);
                DelegateProgressBarVisible d2 = ProgressBarVisible;
                Invoke(d2, tspProgressBar1, false);
                DelegateSetStatusLabelText d = SetStatusLabelText;
                Invoke(d, tspLabel1, _tspLabel13);
            }
        }
        /// <summary>
        /// Adds a checked node, labelled with the file name, under argParentNode for each child in
        /// argFilesAssoc, and descends into children whose names end in "iam". For example, A.iam
        /// depending on B.iam and C.ipt, with B.iam depending on D.ipt, gives A &gt; B &gt; D and A
        /// &gt; C. A set with no associations is a leaf.
        /// </summary>
        private void GetSubComponentsDLL(Autodesk.Connectivity.WebServices.FileAssocArray argFilesAssoc, TreeNode argParentNode)
        {
            if (argFilesAssoc.FileAssocs == null) return;
            foreach (Autodesk.Connectivity.WebServices.FileAssoc oFileAssocDLL in argFilesAssoc.FileAssocs)
            {
                try
                {
                    TreeNode oNode = new TreeNode(oFileAssocDLL.CldFile.Name);
                    string sFileExtension = oFileAssocDLL.CldFile.Name.Substring(oFileAssocDLL.CldFile.Name.Length - 3, 3).ToLower();

                    // Unlike GetImageIndex, there is no generic case here: other extensions keep
                    // the node's default image index.
                    switch (sFileExtension)
                    {
                        case "ipt":
                            oNode.ImageIndex = oNode.SelectedImageIndex = (int)VaultFolderTypes.AssemblyIpt;
                            break;
                        case "iam":
                            oNode.ImageIndex = oNode.SelectedImageIndex = (int)VaultFolderTypes.AssemblyIam;
                            break;
                        case "idw":
                            oNode.ImageIndex = oNode.SelectedImageIndex = (int)VaultFolderTypes.AssemblyIdw;
                            break;
                        case "ipn":
                            oNode.ImageIndex = oNode.SelectedImageIndex = (int)VaultFolderTypes.AssemblyIpn;
                            break;
                    }
                    oNode.Tag = oFileAssocDLL.CldFile;
                    oNode.Checked = true;
                    DelegateSetStatusLabelText d = SetStatusLabelText;
                    // The status line names each component as it is added.
                    Invoke(d, tspLabel1, _tspLabel12 + " " + oNode.Text);
                    DelegateAddNodeToParent d4 = AddNodeToParent;
                    Invoke(d4, argParentNode, oNode);
                    // recursive call
                    if (oFileAssocDLL.CldFile.Name.ToLower().EndsWith("iam"))
                    {
                        // Only assemblies are descended into, with one more association query per
                        // assembly, so the tree's depth follows the assembly nesting.
                        GetSubComponentsDLL(Vault.con.WebServiceManager.DocumentService.GetFileAssociationsByIds(new long[]
                            {
                                Vault.con.WebServiceManager.DocumentService.GetFileById(oFileAssocDLL.CldFile.Id).Id
                            }, FileAssociationTypeEnum.None, false, FileAssociationTypeEnum.Dependency, false, false,
                            true)[0], oNode);
                    }
                }
                catch (Exception ex)
                {
                    // A failing component is reported in a message box, and its siblings are still
                    // processed.
                    MessageBox.Show(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Adds the number of checked nodes at every depth of oNodes to trvAssemlbyNodesCount
        /// without resetting it first. A checked root with two checked children and one unchecked
        /// grandchild adds 3.
        /// </summary>
        private void CountNodes(TreeNodeCollection oNodes)
        {
            foreach (TreeNode oNode in oNodes)
            {
                if (oNode.Checked)
                {
                    trvAssemlbyNodesCount++;
                }
                CountNodes(oNode.Nodes);
            }
        }

        
        #endregion
    }
}
