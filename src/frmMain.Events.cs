/*
 * Event handlers and helpers for the main form. The outer tabContainer picks a source mode
 * (project, vault, folder or file list), and each mode runs as a wizard through its own inner tab
 * control. The inner controls share the files page and the job page, which are moved between them.
 * Handlers check what the user has chosen before a page may be left or entered, reload the XML
 * configuration after settings dialogs, and move generated output files next to their source
 * drawings. They share the form's state: _selectedTab, _assemblyFile, _fileListPath,
 * _converterSettings and the current job.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VDF = Autodesk.DataManagement.Client.Framework;
using System.Reflection;
using Autodesk.Connectivity.WebServices;
using System.Xml.Serialization;
using PeldaRixDll;
using PeldaRix.Dialogs;
using PeldaRixConfiguration;
using TORDARIX_Explorer;
using File = System.IO.File;
using VaultFile = Autodesk.Connectivity.WebServices.File;

#pragma warning disable 618
namespace PeldaRix
{
    public partial class frmMain : Form
    {
        #region << Assignments >>
        /// <summary>
        /// Takes drawings found by a Vault search and loads their referenced models into the file
        /// list. It selects all of them, remembers the drawing names in PreselectFiles and then
        /// advances the wizard as if Next had been clicked.
        /// </summary>
        internal void ShowFoundVaultDrawings(VaultFile[] files)
        {
            // The extension test ignores case, so "A.IDW" and "b.Dwg" both pass. Files with any
            // other extension are dropped before any service call.
            List<VaultFile> idwList = files.Where(f=>Path.GetExtension(f.Name).ToLower()==".idw"|| Path.GetExtension(f.Name).ToLower() == ".dwg").ToList();
            List<VaultFile> resolved = new List<VaultFile>();
            if (idwList != null && idwList.Count>0)
            {
                foreach (VaultFile idw in idwList)
                {
                    // One association query per drawing asks only for dependency children. If a
                    // drawing has no associations, FileAssocs[0] throws and the empty catch leaves
                    // that drawing out of the resolved list.
                    try
                    {
                        //Get associations and information for this file.
                        FileAssocArray fileAssociationRes = Vault.con.WebServiceManager.DocumentService.GetFileAssociationsByIds(
                                                                                            new long[] { idw.Id },
                                                                                            FileAssociationTypeEnum.None,
                                                                                            false,
                                                                                            FileAssociationTypeEnum.Dependency,
                                                                                            false,
                                                                                            false,
                                                                                            true
                                                                                            )[0];
                        // Only the first dependency child is taken, so a drawing that references
                        // several files adds just one of them.
                        VaultFile reference = fileAssociationRes.FileAssocs[0].CldFile;
                        resolved.Add(reference);
                    }
                    catch {
                    }
                }
            }
            // The resolved models fill lvwFiles, and every item is then selected so the next
            // wizard step works on all of them.
            FillFilesDLL(resolved.ToArray());
            foreach (ListViewItem item in lvwFiles.Items)
            {
                item.Selected = true;
            }
            // PreselectFiles is replaced, not extended, and holds the drawing names from the
            // filtered list, including drawings that resolved to nothing.
            PreselectFiles = new List<string>();
            foreach (VaultFile idw in idwList)
            {
                PreselectFiles.Add(idw.Name);
            }
            // Null sender and args stand in for a real button click to move to the next step.
            cmdNext_Click(null, null);
        }
        #endregion

        #region << Copy Files to Origin Paths >>
        /// <summary>
        /// Save real files in same path as origin
        /// </summary>
        /// <param name="OrignalFileNames">IDW</param>
        /// <param name="serverfiles">PDF/DXF</param>
        void SaveFilesInOriginPaths(ArrayList OrignalFileNames, string[] serverfiles, bool createSubFolder, string SubFolder, string extension, ref List<string> allFileTargets)
        {
            // Moves each server output file whose extension matches into a folder derived from the
            // drawing it was printed from, and records every destination in allFileTargets. The
            // drawing is found by matching the job's print file name for each Inventor drawing
            // against the server file path.
            string source;
            string target;
            // With this customization on, the destination depends only on the source drawing's
            // path and name, and createSubFolder and SubFolder play no part.
            if (bIxsaliaCustomization)
            {
                source = "";
                target = "";
                foreach (string file in serverfiles)
                {
                    // Path.GetExtension returns the dot, so extension must be given with it, for
                    // example ".pdf". The comparison ignores case.
                    if (Path.GetExtension(file).ToUpper().Equals(extension.ToUpper()))
                    {
                        source = "";
                        try
                        {

                            // If no drawing's print name equals this file, FirstOrDefault yields
                            // null, the member access throws, and the catch sets source to "", so
                            // the file is skipped and left where it is.
                            source = oCurrentJob.DrawingFiles.OfType<InventorFile>().FirstOrDefault(f => oCurrentJob.GetPrintFileName(f).Equals(file)).FileState.File;
                        }
                        catch
                        {
                            source = "";
                        }
                        if (source != "")
                        {
                            string fileId = Path.GetFileNameWithoutExtension(source);
                            target = Path.GetDirectoryName(source);
                            string lastDir = Path.GetFileName(target);
                            // Example: source C:\P\Sub\A-123-B-C-D.idw gives fileId "A-123-B-C-D",
                            // five parts, part [1] "123" and lastDir "Sub". The target is then
                            // C:\P\DXF-STEP-PDF\Sub.
                            string[] splitted = fileId.Split(new string[]{"-"},StringSplitOptions.RemoveEmptyEntries);
                            if (splitted != null && splitted.Length>4 && splitted[1]!="000" && !lastDir.StartsWith("00")) // already sorted
                            {
                                target = Path.GetDirectoryName(target);
                                target = Path.Combine(target, "DXF-STEP-PDF");
                                target = Path.Combine(target, lastDir);
                                
                            }
                            else
                            {
                                // For a name with four or fewer parts, part [1] equal to "000", or
                                // a folder starting with "00", the output goes into a DXF-STEP-PDF
                                // folder inside the drawing's own folder, for example
                                // C:\P\Sub\DXF-STEP-PDF.
                                target = Path.Combine(target, "DXF-STEP-PDF");
                            }
                            if (!Directory.Exists(target))
                            {
                                Directory.CreateDirectory(target);
                            }
                            target = Path.Combine(target, Path.GetFileName(file));
                            // Copy overwrites an existing output of the same name. The target is
                            // recorded before the source is deleted, and a failed delete is
                            // ignored, so the file then remains in both places.
                            File.Copy(file, target, true);
                            allFileTargets.Add(target);
                            try
                            {
                                File.Delete(file);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            else
            {
                source = "";
                target = "";
                foreach (string file in serverfiles)
                {
                    if (Path.GetExtension(file).ToUpper().Equals(extension.ToUpper()))
                    {
                        source = "";
                        try
                        {
                            source = oCurrentJob.DrawingFiles.OfType<InventorFile>().FirstOrDefault(f => oCurrentJob.GetPrintFileName(f).Equals(file)).FileState.File;
                        }
                        catch
                        {
                            source = "";
                        }
                        if (source != "")
                        {
                            // The job's target directory is created here even though the copy
                            // below goes to the drawing's folder.
                            if (!Directory.Exists(oCurrentJob.TargetDirectory))
                            {
                                Directory.CreateDirectory(oCurrentJob.TargetDirectory);
                            }
                            target = Path.GetDirectoryName(source);
                            // SubFolder is created inside the drawing's folder only when
                            // createSubFolder is set. Otherwise the output lands directly beside
                            // the drawing.
                            if (createSubFolder)
                            {
                                target = Path.Combine(target, SubFolder);
                                if (!Directory.Exists(target))
                                {
                                    Directory.CreateDirectory(target);
                                }
                            }
                            target = Path.Combine(target, Path.GetFileName(file));
                            File.Copy(file, target, true);
                            allFileTargets.Add(target);
                            try
                            {
                                File.Delete(file);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region << Files not found warning dialog >>
        /// <summary>
        /// Runs when a search returns no drawings and offers at most one of two prompts, each of
        /// which the user can silence for good. For an assembly search with fast search on, the
        /// first prompt can turn fast search off, and the method returns before the second prompt
        /// can appear.
        /// </summary>
        private void ShowNoDrawingFoundDialog(SearchTypeEnum searchTypeEnum, Form parent)
        {
            frmCustomMessageBox fMsg = null;
            PeldaRix.Properties.Settings oSettings = new PeldaRix.Properties.Settings();

            if (oSettings.bShowDeactivateFastSearchMessage)
            {
                if (searchTypeEnum== SearchTypeEnum.AssemblySearch)
                {
                    // The configuration is reread from the XML beside the executing assembly, so
                    // the FastSearch test sees the saved value, not a stale copy.
                    _converterSettings = FX64Serialization.readXML<FX64AutoConverterSettings>(System.IO.Path.GetDirectoryName(_assembly.Location) + @"\PeldaRixConfiguration.xml");
                    if (_converterSettings.FastSearch)
                    {
                        string txt = "";
                        if (TORDARIX_Utility.Language == "Deutsch") {txt = @"Die Suchfunktion von PeldaRix hat mit den aktuellen Einstellungen keine Zeichnungen gefunden. Soll die Schnellsuche deaktiviert und erneut gesucht werden?";}
                        else                                    {txt = @"The search functions of PeldaRix didn't find any drawings with the current settings. Do you want to de-activate the fast search option and search again?";}
                        fMsg = new frmCustomMessageBox(frmCustomMessageBox.DialogType.YesNo, txt, 1);
                        if (fMsg.ShowDialog(parent) == System.Windows.Forms.DialogResult.Yes)
                        {
                            _converterSettings.FastSearch = false;
                            // The changed setting is written back to the same XML file before the
                            // search is repeated, so the refresh reads FastSearch off.
                            FX64Serialization.writeXML<FX64AutoConverterSettings>(_converterSettings, System.IO.Path.GetDirectoryName(_assembly.Location) + @"\PeldaRixConfiguration.xml");
                            // Invoke runs the refresh on the thread that owns the form's handle
                            // and waits for it to finish.
                            this.Invoke(new MethodInvoker(() => RefreshTabFiles()));
                        }
                        // The "don't show again" choice is stored in user settings whatever answer
                        // was given to the question.
                        if (fMsg.bDontShowAgain)
                        {
                            oSettings.bShowDeactivateFastSearchMessage = false;
                            oSettings.Save(); 
                        }
                        // Returning here means the search-options prompt is never shown in the
                        // same call as the fast-search prompt.
                        return;
                    }
                }
            }
            if (oSettings.bShowCheckSearchOptionsMessage)
            {
                string txt = "";
                if (TORDARIX_Utility.Language == "Deutsch"){txt = @"Die Suchfunktion von PeldaRix hat mit den aktuellen Einstellungen keine Zeichnungen gefunden. Wollen Sie die Suchoptionen überprüfen?";}
                else {txt = @"The search functions of PeldaRix didn't find any drawings with the current settings. Do you want to review the search options?";}
                fMsg = new frmCustomMessageBox(frmCustomMessageBox.DialogType.YesNo, txt, 0);
                if (fMsg.ShowDialog(parent) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The configuration dialog opens on its search options page, and the
                    // configuration is reloaded only when the dialog closes with OK.
                    PeldaRixConfiguration.frmMain f = new PeldaRixConfiguration.frmMain("tabSearchOptions");
                    f.ShowInTaskbar = false;
                    f.StartPosition = FormStartPosition.CenterParent;
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        ReloadConfig();
                    }
                }
                if (fMsg.bDontShowAgain)
                {
                    oSettings.bShowCheckSearchOptionsMessage = false;
                    oSettings.Save(); 
                }
            }
        }
        #endregion

        #region << List Specific Assignments >>
        private void lvwDrawings_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // The limit applies only in trial mode. Example: checking an 11th drawing makes
            // CheckedItems.Count 11, which is over 10, so that item is unchecked again and the
            // trial message is shown.
            if (!TORDARIX_Utility.bIsTrial) return;
            if (lvwDrawings.CheckedItems.Count > 10)
            {
                e.Item.Checked = false;
                MessageBox.Show(this, sTrialMessageCheckItems, "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        #endregion
        #region << Plotting >>
        /// <summary>
        /// Plain wrapper around _bFileListAppend with no side effects.
        /// </summary>
        internal bool bFileListAppend { get { return _bFileListAppend; } set { _bFileListAppend = value; } }
        #endregion

        #region << Events >>
        /// <summary>
        /// Get config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tspConfig_Click(object sender, EventArgs e)
        {
            PeldaRixConfiguration.frmMain f = new PeldaRixConfiguration.frmMain();
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.CenterParent;
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                ReloadConfig();
            }
        }
        /// <summary>
        /// Rereads the XML configuration and pushes it into the explorers and flags. An empty or
        /// missing ignore list leaves the explorers' previous ignore lists in place, because the
        /// assignment happens only for a non-empty list.
        /// </summary>
        private void ReloadConfig()
        {
            _converterSettings = FX64Serialization.readXML<FX64AutoConverterSettings>(System.IO.Path.GetDirectoryName(_assembly.Location) + @"\PeldaRixConfiguration.xml");
            if (_converterSettings.SearchIgnoreList != null && _converterSettings.SearchIgnoreList.Count > 0)
            {
                // The same list instance is shared by all three explorers.
                this.ctlFilelistExplore.IgnoreList = this.ctlFolderExplorer.IgnoreList = this.ctlProjectExplorer.IgnoreList = _converterSettings.SearchIgnoreList;
            }
            if (_converterSettings.ReadDWG)
            {
                // With DWG reading on, the folder explorer matches both drawing types; otherwise
                // it matches only .idw.
                ctlFolderExplorer.FileSearchPattern = "*.idw|*.dwg";
            }
            else
            {
                ctlFolderExplorer.FileSearchPattern = "*.idw";
            }
            bSearchDWG = _converterSettings.ReadDWG;
            ReadExtraInfo = _converterSettings.ReadExtraInfo;
        }

        /// <summary>
        /// Checks the inner page being left, e.TabPage, against the outer mode in SelectedTab, and
        /// cancels the page change when required input is missing. When the input is valid, it
        /// stops running threads and rebuilds the files page before the next page shows.
        /// </summary>
        private void TabControl_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            bool blnKilled;
            if (e.TabPage == null) return;


            if (SelectedTab.Equals(tabProject) && e.TabPage.Equals(tabProjectSource))
            {
                saveProjectLocationState();
                if (ctlProjectExplorer.SelectedFiles.Count == 0)
                {
                    MessageBox.Show(_myLanguage.GetString("MsgNoAssemblyFile"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                // Only the first selected file is used as the assembly. If validation fails, the
                // message is shown only when blnKilled is set, but the page change is cancelled
                // either way.
                _assemblyFile = ctlProjectExplorer.SelectedFiles[0];
                if (!validateInventorDocument(_assemblyFile, out blnKilled))
                {
                    if (blnKilled) MessageBox.Show(_myLanguage.GetString("MsgOpenFileError"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                // Threads are stopped before the refresh so that old work does not fill the files
                // page being rebuilt.
                StopThreads();
                RefreshTabFiles();
            }
            if (SelectedTab.Equals(tabList) && e.TabPage.Equals(tabFilelistSource))
            {
                // On the first pass a file must be selected. Later passes keep the old path unless
                // a new file is selected, and cancel the move when nothing is selected.
                if (_fileListPath == null || _fileListPath == "")
                {
                    if (ctlFilelistExplore.SelectedFiles.Count == 0)
                    {
                        MessageBox.Show(_myLanguage.GetString("MsgNoFileSelected"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                        return;
                    }

                    _fileListPath = ctlFilelistExplore.SelectedFiles[0];
                    StopThreads();
                    RefreshTabFiles();
                }
                else
                {
                    if (ctlFilelistExplore.SelectedFiles != null && ctlFilelistExplore.SelectedFiles.Count > 0)
                    {
                        _fileListPath = ctlFilelistExplore.SelectedFiles[0];
                        this.StopThreads();
                        this.RefreshTabFiles();
                    }
                    else
                    {
                        // This cancel does not return, so the button and splitter updates at the
                        // end still run.
                        e.Cancel = true;
                    }
                }
            }
            if (SelectedTab.Equals(tabVault) && e.TabPage.Equals(tabVaultSource))
            {
                // In Vault mode a file must be selected in lvwFiles before the files page can
                // open.
                if (lvwFiles.SelectedItems.Count == 0)
                {
                    MessageBox.Show(_myLanguage.GetString("MsgNoAssemblyFile"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    return;
                }

                StopThreads();
                RefreshTabFiles();
                // RefreshVaultTab runs on its own thread, and the next line does not wait for it.
                new Thread(new ThreadStart(RefreshVaultTab)) { Name = "RefreshVaultTab" }.Start();
                // MethodInvoker.Invoke is a direct call, so the unchecking runs on this thread
                // right away.
                new MethodInvoker(() => UncheckReferenceComponents_Vault()).Invoke();
            }
            // These run on every page change that was not ended by a return above: opening a file
            // location is off for Vault, and the left panel is hidden in file list mode.
            cmdOpenFileLocation.Enabled = !SelectedTab.Equals(tabVault);
            splitFilesTab.Panel1Collapsed = SelectedTab.Equals(tabList);
        }

        private void TabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Only entering the job page is checked. Folder mode needs an explorer selection, and
            // every other mode needs at least one checked drawing.
            if (e.TabPage.Equals(tabPageJob))
            {
                bool blnFound = false;
                if ((tabContainer.SelectedTab.Equals(tabFolder)))
                {
                    blnFound = ctlFolderExplorer.SelectedFiles.Count > 0;
                }
                else
                {
                    foreach (ListViewItem item in lvwDrawings.Items)
                    {
                        if (item.Checked)
                        {
                            blnFound = true;
                            break;
                        }
                    }
                }
                if (!blnFound)
                {
                    MessageBox.Show(_myLanguage.GetString("MsgNoFilesSelected"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Switch back to previous tab step
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdBackTab_Click(object sender, EventArgs e)
        {
            // Steps the active mode's inner tab control back one page, never below index 0. nTab
            // holds the new index, except in folder mode where it stays -1.
            int nTab = -1;
            switch (SelectedTab.Name)
            {
                case "tabProject": if (tabctlProject.SelectedIndex >= 1) tabctlProject.SelectedIndex -= 1; nTab = tabctlProject.SelectedIndex; break;
                case "tabVault": if (tabctlVault.SelectedIndex >= 1) tabctlVault.SelectedIndex -= 1; nTab = tabctlVault.SelectedIndex; break;
                case "tabFolder": if (tabctlFolder.SelectedIndex >= 1) tabctlFolder.SelectedIndex -= 1; break;
                case "tabList": if (tabctlFilelist.SelectedIndex >= 1) tabctlFilelist.SelectedIndex -= 1; nTab = tabctlFilelist.SelectedIndex; break;
                default: break;
            }
            // Back on the source page, an empty _assemblyFile is restored from tabProject.Tag and
            // threads are stopped. Any exception here is swallowed.
            if (nTab == 0 && !SelectedTab.Equals(tabFolder))
            {
                try
                {
                    if (_assemblyFile == "")
                        if ((string)tabProject.Tag != "")
                            _assemblyFile = (string)tabProject.Tag;
                    StopThreads();
                }
                catch { }
            }
        }

        private void tabContainer_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // The validating handler is removed from all four inner controls first, so clearing
            // and refilling pages does not fire it. Because it is removed before it is added, the
            // active control never holds it twice.
            tabctlVault.Selecting -= TabControl_Selecting;
            tabctlFolder.Selecting -= TabControl_Selecting;
            tabctlFilelist.Selecting -= TabControl_Selecting;
            tabctlProject.Selecting -= TabControl_Selecting;

            chkUnsortiert.Visible = e.TabPage.Name == "tabList";
            // The inner tab control gets its window before the shared pages move into it.
            foreach (Control c in e.TabPage.Controls)
            {
                IntPtr h = c.Handle;
            }

            // A TabPage has one parent, so adding the shared files and job pages to this mode's
            // control takes them out of the previous one. Folder mode gets no files page.
            switch (e.TabPage.Name)
            {
                case "tabVault":
                    tabctlVault.TabPages.Clear();
                    tabctlVault.TabPages.Add(tabVaultSource);
                    tabctlVault.TabPages.Add(tabPageFiles);
                    tabctlVault.TabPages.Add(tabPageJob);
                    _selectedTab = e.TabPage;
                    SetVaultOriented();
                    tabctlVault.Selecting += TabControl_Selecting;
                    break;
                case "tabFolder":
                    tabctlFolder.TabPages.Clear();
                    tabctlFolder.TabPages.Add(tabFolder_Source);
                    tabctlFolder.TabPages.Add(tabPageJob);
                    _selectedTab = e.TabPage;
                    SetFolderOriented();
                    tabctlFolder.Selecting += TabControl_Selecting;
                    break;
                case "tabList":
                    tabctlFilelist.TabPages.Clear();
                    tabctlFilelist.TabPages.Add(tabFilelistSource);
                    tabctlFilelist.TabPages.Add(tabPageFiles);
                    tabctlFilelist.TabPages.Add(tabPageJob);
                    _selectedTab = e.TabPage;
                    SetFileList();
                    tabctlFilelist.Selecting += TabControl_Selecting;
                    break;
                // Any page other than vault, folder or list is treated as project mode.
                default:
                    tabctlProject.TabPages.Clear();
                    tabctlProject.TabPages.Add(tabProjectSource);
                    tabctlProject.TabPages.Add(tabPageFiles);
                    tabctlProject.TabPages.Add(tabPageJob);
                    _selectedTab = e.TabPage;
                    SetProjectOriented();
                    tabctlProject.Selecting += TabControl_Selecting;
                    break;
            }
        }
        /// <summary>
        /// The getter returns the mode recorded by tabContainer_Selecting. The setter changes
        /// tabContainer, which raises Selecting and updates _selectedTab that way; exceptions from
        /// the switch are swallowed.
        /// </summary>
        public TabPage SelectedTab { get { return _selectedTab; } set { try { tabContainer.SelectedTab = value; } catch { } } }


        private void TabControl_Selected(object sender, TabControlEventArgs e)
        {
            // Sets which buttons show for the inner page just entered. Example: on the files page
            // in Vault mode, cmdRefreshVault shows and cmdRefresh is hidden.
            chkUnsortiert.Visible = e.TabPage.Equals(tabFilelistSource) && tabContainer.SelectedTab.Equals(tabList);
            cmdRefreshVault.Visible = e.TabPage.Equals(tabPageFiles) && SelectedTab == tabVault;
            cmdRefresh.Visible = e.TabPage.Equals(tabPageFiles) && SelectedTab != tabVault;
            cmdCancelTab0.Visible = !e.TabPage.Equals(tabPageFiles);
            cmdNext.Text = e.TabPage.Equals(tabPageJob) ? _myLanguage.GetString("cmdNext") : _myLanguage.GetString("cmdNextStep");
            // Back is enabled on the files page for vault, project and list modes, and on the job
            // page in every mode.
            cmdBack.Enabled = ((this.SelectedTab == this.tabVault || this.SelectedTab == this.tabProject || this.SelectedTab == this.tabList) && e.TabPage == this.tabPageFiles) || e.TabPage == this.tabPageJob;
            
            cmdJobViewer.Visible = e.TabPage == this.tabPageJob;
            // Mono stacks a list view's header under its items when the list was laid out while hidden;
            // laying the lists out again once the page is shown puts the headers back on top.
            if (e.TabPage == this.tabPageJob)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    foreach (ListView list in new ListView[] { lvwJobList, lvwFinishedJobs, lvwServer })
                    {
                        list.BeginUpdate();
                        list.EndUpdate();
                    }
                }));
            }
            
            // The recursion option shows only in folder mode, on its source page or the files
            // page.
            chkRecurse_Folder.Visible = SelectedTab == tabFolder && (e.TabPage == tabFolder_Source || e.TabPage == tabPageFiles);
            
            
        }
        private void configureDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag copied from the output checkbox by ctxOutputMenu_Opening selects the page
            // the configuration dialog opens on. A null Tag converts to 0.
            int nSetting = Convert.ToInt32((sender as ToolStripMenuItem).Tag);
            PeldaRixConfiguration.frmMain f = new PeldaRixConfiguration.frmMain(nSetting.ToString());
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.CenterParent;
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                ReloadConfig();
            }
        }

        private void ctxOutputMenu_Opening(object sender, CancelEventArgs e)
        {
            // The menu is retargeted only when opened from a checkbox, taking its Tag and building
            // the label from its text in the current language.
            if (sender is ContextMenuStrip && (sender as ContextMenuStrip).SourceControl is CheckBox)
            {
                configureDeviceToolStripMenuItem.Tag = ((sender as ContextMenuStrip).SourceControl as CheckBox).Tag;
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    configureDeviceToolStripMenuItem.Text = ((sender as ContextMenuStrip).SourceControl as CheckBox).Text + " konfigurieren";
                }
                else
                {
                    configureDeviceToolStripMenuItem.Text = "configure " + ((sender as ContextMenuStrip).SourceControl as CheckBox).Text;
                }
            }
        }

        private void infoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A new information dialog is built only when none exists or the old one was disposed.
            // While a live instance exists, the click does nothing.
            if (infoDialog == null || infoDialog.IsDisposed)
            {
                // The first argument is 1 in trial mode and 0 otherwise.
                infoDialog = new FX64Lic.frmSoftwareInformation((TORDARIX_Utility.bIsTrial) ? 1 : 0, 2, 11, "2022", PeldaRixDll.PeldaRixVersion.PlotVersionLong, System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                infoDialog.ShowInTaskbar = false;
                infoDialog.StartPosition = FormStartPosition.CenterParent;
                infoDialog.ShowDialog(this);
                // The restart notice follows every close of the modal dialog, whether or not the
                // licence changed.
                MessageBox.Show((TORDARIX_Utility.Language == "Deutsch") ? "Änderungen an Ihrer Lizenz werden erst nach Neustart des PeldaRix Client wirksam!" : "Changes to your licence will take effect after you restart the PeldaRix Client program", "TORDARIX License", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #region << Opening and Saving of Listfiles >>
        #endregion

        #region << Link >>
        private void lblLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The vendor site opens through explorer.exe, with a page chosen by the UI language.
            if (TORDARIX_Utility.Language=="Deutsch"){System.Diagnostics.Process.Start("explorer.exe", "http://www.plotvendor.example/");}
            else {System.Diagnostics.Process.Start("explorer.exe", "http://www.plotvendor.example/index.php?lang=en");}
        }
        #endregion
        #region << Login >>
        private void chkAutoLogin_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkAutoLogin.Checked)
            {
                // Checking auto-login starts a login only while the button still reads "Login".
                // The flag is then saved on the first stored login whose server address equals the
                // combo text.
                if (cmdLogIn.Text == "Login")
                {
                    cmdLogIn_Click(null, null);
                }
            }
            foreach (FX64VaultAccess item in TORDARIX_Utility.VaultLoginList.LogInList)
            {
                if (cmbServer.Text == item.ServerAdress)
                {
                    item.AutoLogin = chkAutoLogin.Checked;
                    break;
                }
            }
        }
        #endregion

        private void cmdOpenFileLocation_Click(object sender, EventArgs e)
        {
            if (lvwDrawings.SelectedIndices.Count > 0)
            {
                // Item text holds the drawing's full path, and only the first selected item is
                // used. Explorer opens only if the folder exists.
                string target = Path.GetDirectoryName(lvwDrawings.Items[lvwDrawings.SelectedIndices[0]].Text);
                if (target != "" && Directory.Exists(target))
                {
                    System.Diagnostics.Process.Start("explorer.exe", target);
                }
            }
        }

        private void cmdFileLocationsToList_Click(object sender, EventArgs e)
        {
            if (lvwDrawings.Items.Count == 0) return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Text|*.txt";
            sfd.DefaultExt = ".txt";
            sfd.Title = (TORDARIX_Utility.Language == "Deutsch") ? "Bitte Speicherpfad und Name für die Ausgabedatei angeben" : "Please specify a file location and name for the output file";
            if (sfd.ShowDialog () == DialogResult.OK)
            {
                // All list entries are written one per line, and explorer then opens the folder of
                // the saved file.
                StringBuilder sb = new StringBuilder();
                foreach (ListViewItem item in lvwDrawings.Items)
                {
                    sb.Append(item.Text);
                    sb.Append(Environment.NewLine);
                }
                File.WriteAllText(sfd.FileName, sb.ToString());
                if (File.Exists(sfd.FileName))
                {
                    System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(sfd.FileName));
                }
            }
            sfd.Dispose();
        }

        private void cmdSelectedFileLocationsToList_Click(object sender, EventArgs e)
        {
            // Nothing happens when the list is empty or no item is checked. Only checked items are
            // written.
            if (lvwDrawings.Items.Count == 0 || lvwDrawings.Items.OfType<ListViewItem>().Where(item => item.Checked).Count()==0) return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Text|*.txt";
            sfd.DefaultExt = ".txt";
            sfd.Title = (TORDARIX_Utility.Language == "Deutsch") ? "Bitte Speicherpfad und Name für die Ausgabedatei angeben" : "Please specify a file location and name for the output file";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                StringBuilder sb = new StringBuilder();
                foreach (ListViewItem item in lvwDrawings.Items.OfType<ListViewItem>().Where(item => item.Checked))
                {
                    sb.Append(item.Text);
                    sb.Append(Environment.NewLine);
                }
                File.WriteAllText(sfd.FileName, sb.ToString());
                if (File.Exists(sfd.FileName))
                {
                    System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(sfd.FileName));
                }
            }
            sfd.Dispose();
        }

        public void AddExternalJob(Job externalJob)
        {
            // The job directory is checked only if the server could be started on demand, and the
            // job is sent only when both succeed. Otherwise a restore failure message is shown.
            if (StartServerOnDemand(true) && CheckServerJobDir(externalJob))
            {
                SendNewJob(externalJob);
            }
            else 
            {
                MessageBox.Show((TORDARIX_Utility.Language == "Deutsch") ? "Job " + externalJob.JobName + " konnte nicht wiederhergestellt werden!" : "Failed to restore Job " + externalJob.JobName, "PeldaRix Restore Job", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateSplashscreen(string text)
        {
            // Sets the status text on the shared splash screen.
            FX64Splasher.Status = text;
        }
        private void chkWinAuth_CheckedChanged(object sender, EventArgs e)
        {
            // With Windows authentication the user and password fields are disabled. The choice is
            // stored on the first login entry for the server in the combo box.
            txtPassword.Enabled = labPassword.Enabled = txtUser.Enabled = labUser.Enabled = !chkWinAuth.Checked;
            foreach (FX64VaultAccess item in TORDARIX_Utility.VaultLoginList.LogInList)
            {
                if (cmbServer.Text == item.ServerAdress)
                {
                    item.WindowsAuthentication = chkWinAuth.Checked;
                    break;
                }
            }
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            // The list is refiltered only when lvwFiles.Tag holds a Vault Folder, which passes the
            // current folder along with the filter text.
            if (lvwFiles.Tag != null && lvwFiles.Tag is Folder) FillFilesDLL(lvwFiles.Tag as Folder, txtFilter.Text);
        }

        private void searchVaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!trvFolders.Enabled) return;
            // One search dialog is kept and shown again until it is disposed. Nothing opens while
            // the folder tree is disabled.
            if (searchVault == null || searchVault.IsDisposed)
            {
                searchVault = new PeldaRix.Dialogs.frmSearchVault(this, Vault.con.WebServiceManager);
            }
            searchVault.ShowDialog(this);
        }

        #region << Searching Function >>
        #endregion

        private void chkRecurse_Folder_CheckedChanged(object sender, EventArgs e)
        {
            // Toggles recursive file search in the folder explorer.
            ctlFolderExplorer.RecursiveFileSearch = chkRecurse_Folder.Checked;
        }

        private void chkPrinter_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // A new Font is made from the current one on each change, so checked devices show bold
            // white and unchecked ones regular dim gray.
            if (checkBox.Checked)
            {
                checkBox.ForeColor = Color.White;
                checkBox.Font = new System.Drawing.Font(checkBox.Font, FontStyle.Bold);
            }
            else
            {
                checkBox.ForeColor = Color.DimGray;
                checkBox.Font = new System.Drawing.Font(checkBox.Font, FontStyle.Regular);
            }
        }

        private void tspReferenzenDeselektieren_Click(object sender, EventArgs e)
        {
            // References are unchecked only in project or Vault mode. Other modes ignore the
            // command.
            if (tabContainer.SelectedTab.Equals(tabProject))
        {
                UncheckReferenceComponents_Project();
            }
            else if (tabContainer.SelectedTab.Equals(tabVault))
            {
                UncheckReferenceComponents_Vault();
            }
        }

        private void cmsTreeView_Opening(object sender, CancelEventArgs e)
        {
            
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
#pragma warning restore 618
