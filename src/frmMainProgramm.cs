/*
 * Provides the main form's worker-thread bodies, Vault thumbnail decoding, startup and shutdown
 * persistence of window and login settings, and thread shutdown. Worker code reaches controls only
 * through the form's Invoke, passing each UI delegate a two-element array of control and value.
 * LoadSettings restores layout, lists Inventor design projects through _apprentice, selects the
 * saved tab, reads the Vault login XML beside the assembly and may log in automatically.
 * SaveSettings writes the same values back in mirror order. RefreshTabFiles starts the search
 * threads for the active tab, and StopThreads aborts the running ones.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Microsoft.Win32;
using DesignProject = Inventor.DesignProject;
using PeldaRix.Properties;
using System.Security.Cryptography;
using Inventor;
using PeldaRixDll;


namespace PeldaRix
{
    public partial class frmMain
    {



        #region Threads

        #region RefreshDrawingList2
        /// <summary>
        /// Sends every UI change through Invoke, as a thread body must. It shows the progress bar,
        /// marks the refresh button, clears lvwDrawings and walks trvAssembly. The finally block
        /// then restores the button, bar and status label, and decides between a "no drawings"
        /// outcome and recording the tree's root assembly.
        /// </summary>
        private void RefreshDrawingList2()
        {
            try
            {
                // Invoke is synchronous, so the progress bar is visible before the tree walk
                // starts. The array order matches ProgressBarVisible's parameters: control first,
                // then the flag.
                DelegateProgressBarVisible delegateProgressBarVisible = new DelegateProgressBarVisible(ProgressBarVisible);
                object[] invokeParameter = new object[2];
                invokeParameter[0] = tspProgressBar1;
                invokeParameter[1] = true;
                Invoke(delegateProgressBarVisible, invokeParameter);
                // The button shows image 1 while the walk runs. The finally block sets image 5, so
                // the button is restored whether the walk succeeds or throws.
                DelegateSetImageIndex delegateGetImageIndexFromListViewItem = new DelegateSetImageIndex(SetImageIndex);
                invokeParameter = new object[2];
                invokeParameter[0] = cmdRefreshVault;
                invokeParameter[1] = 1;
                Invoke(delegateGetImageIndexFromListViewItem, invokeParameter);
                // The list is cleared on the UI thread, through the form's Invoke.
                Invoke(new MethodInvoker(() => lvwDrawings.Items.Clear()
                ));

                // The whole root node collection is handed to IterateNodes. The finally block
                // later reads lvwDrawings.Items.Count to judge whether the walk produced any rows.
                IterateNodes(trvAssembly.Nodes);
            }
            catch (Exception ex)
            {
                // Any exception is shown as full text. The finally block still runs, so the
                // progress bar, button and abort button are reset even after an error.
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                DelegateSetImageIndex delegateGetImageIndexFromListViewItem = new DelegateSetImageIndex(SetImageIndex);
                object[] invokeParameter = new object[2];
                invokeParameter[0] = cmdRefreshVault;
                invokeParameter[1] = 5;
                Invoke(delegateGetImageIndexFromListViewItem, invokeParameter);


                DelegateProgressBarVisible delegateProgressBarVisible = new DelegateProgressBarVisible(ProgressBarVisible);
                invokeParameter = new object[2];
                invokeParameter[0] = tspProgressBar1;
                invokeParameter[1] = false;
                Invoke(delegateProgressBarVisible, invokeParameter);

                DelegateSetStatusLabelText delegateSetStatusLabelText = new DelegateSetStatusLabelText(SetStatusLabelText);
                invokeParameter = new object[2];
                invokeParameter[0] = tspLabel1;
                // The status label takes whatever text _tspLabel13 holds at this moment.
                invokeParameter[1] = _tspLabel13;
                Invoke(delegateSetStatusLabelText, invokeParameter);

                // Runs only on the Vault tab with an empty list. If tRefreshDrawingList is null or
                // no longer alive, the no-drawings dialog is shown. If it is alive and not
                // aborting, the dialog is shown too. If an abort was requested or done, only the
                // status text changes. Example: the user presses abort, ThreadState is
                // AbortRequested, and the label gets the interrupted text instead of a dialog.
                if (SelectedTab == tabVault && lvwDrawings.Items.Count == 0)
                {
                    if ((tRefreshDrawingList != null) && (tRefreshDrawingList.IsAlive))
                    {

                        // Both AbortRequested and Aborted count as a user interruption. Any other
                        // state, such as Running, is treated as a normal end with no results.
                        if ((tRefreshDrawingList.ThreadState != System.Threading.ThreadState.AbortRequested) && (tRefreshDrawingList.ThreadState != System.Threading.ThreadState.Aborted))
                        {
                            Invoke(new MethodInvoker(() => ShowNoDrawingFoundDialog(SearchTypeEnum.VaultSearch, this)
                            )
                    );
                        }
                        else
                        {
                            // The language is compared exactly against "Deutsch". Any other value,
                            // including a different spelling or case, falls through to the English
                            // text.
                            if (TORDARIX_Utility.Language == "Deutsch")
                            {
                                Invoke(new MethodInvoker(() => tspLabel1.Text = "Suche abgebrochen"
                                )
            );
                            }
                            else
                            {
                                Invoke(new MethodInvoker(() => tspLabel1.Text = "search interrupted"
                                )
            );
                            }
                        }
                    }
                    else
                    {
                        Invoke(new MethodInvoker(() => ShowNoDrawingFoundDialog(SearchTypeEnum.VaultSearch, this)
                        )
                    );
                    }
                }
                else
                {
                    // This branch is reached on any other tab, or when rows were found. A root
                    // node whose text ends in ".iam", compared case-insensitively, becomes the
                    // current assembly. Its Tag must hold a Vault File for the Id cast to succeed.
                    if (trvAssembly.Nodes.Count > 0)
                    {
                        if (trvAssembly.Nodes[0].Text.ToLower().EndsWith(".iam"))
                        {
                            _assemblyFile = trvAssembly.Nodes[0].Text;
                            _vaultAssemblyFileID = ((Autodesk.Connectivity.WebServices.File)trvAssembly.Nodes[0].Tag).Id;
                        }
                    }
                }


                // Hiding the abort button comes last, so it happens after every outcome above.
                Invoke(new MethodInvoker(() => cmdAbortSearch.Visible = false));
            }
        }
        #endregion

        #region RenderThumbnailToImage
        /// <summary>
        /// Decodes a Vault thumbnail property value into an Image of exactly width by height. A
        /// value that is not a byte array, or an empty one, gives null. The first Int32 selects the
        /// decoder. Any decoding exception is dropped and null is returned.
        /// </summary>
        public static Image RenderThumbnailToImage(PropInst propInst, int width, int height)
        {
            byte[] thumbnailBuf = propInst.Val as byte[];
            if (thumbnailBuf == null || 0 == thumbnailBuf.Length)
                return null;

            Image image = null;
            using (MemoryStream memStream = new MemoryStream(thumbnailBuf))
            using (BinaryReader reader = new BinaryReader(memStream))
            {
                const Int32 WMF = 3;
                const Int32 OLE = 0xE;
                // BinaryReader reads little-endian, so the first four bytes of the buffer form the
                // format code compared below.
                Int32 thumbnailFormat = reader.ReadInt32();
                try
                {
                    // For format 3 or 0xE, four 16-bit values follow the format word and are
                    // skipped. The metafile therefore starts at byte 12 of the buffer: 4 bytes of
                    // format plus 8 skipped.
                    if ((thumbnailFormat == WMF) || (thumbnailFormat == OLE))
                    {
                        // OLE or WMF
                        reader.ReadInt16();     // Fetch as ShortInt - Ignore return
                        reader.ReadInt16();     // Fetch as ShortInt - Ignore return
                        reader.ReadInt16();     // Fetch as ShortInt - Ignore return
                        reader.ReadInt16();     // Fetch as ShortInt - Ignore return
                        // Metafile reads from the stream's current position, which is just past
                        // the 12-byte prefix. The using block disposes the metafile once the
                        // scaled copy exists.
                        using (Metafile meta = new Metafile(reader.BaseStream))
                        {
                            // Create Requested Size - (width, height)
                            image = meta.GetThumbnailImage(width, height, getThumbnailImageAbort, IntPtr.Zero);
                        }
                    }
                    else
                    {
                        // Every other format is read as an ordinary image from the start of the
                        // buffer. The rewind undoes the four bytes consumed by ReadInt32.
                        memStream.Seek(0, SeekOrigin.Begin);
                        // The arguments are useEmbeddedColorManagement true and validateImageData
                        // false. The source image stays open only until GetThumbnailImage has
                        // produced its new scaled Image.
                        using (Image img = Image.FromStream(memStream, true, false))
                        {
                            // Create Requested Size - (width, height)
                            image = img.GetThumbnailImage(width, height, getThumbnailImageAbort, IntPtr.Zero);
                        }
                    }
                }
                catch { }
            }
            // Null if decoding threw. Otherwise this is the scaled image, which the caller owns
            // and should dispose.
            return image;
        }

        /// <summary>
        /// GetThumbnailImage requires an abort callback. Returning false lets every thumbnail
        /// render to completion.
        /// </summary>
        private static bool getThumbnailImageAbort()
        {
            return false;
        }
        #endregion

        #region GetImagePropertiesDLL
        /// <summary>
        /// Collects two file IDs per tagged row of lvwDrawings, DrawingFileID then MasterFileID. It
        /// finds every FILE property definition whose SysName is "Thumbnail" and fetches those
        /// properties in one GetProperties call into propInstDLL. Example: three tagged rows give
        /// six IDs. Repeated IDs are not removed.
        /// </summary>
        private void GetImagePropertiesDLL()
        {
            ArrayList alIDS = new ArrayList();

            PeldaRixDll.VaultFile oVaultFile = null;

            // The rows are read on the UI thread through Invoke, and the returned object is cast
            // back to the list that GetListViewItems builds.
            List<ListViewItem> lviRows = ((List<ListViewItem>)Invoke(new DelegateGetListViewItems(GetListViewItems), lvwDrawings));

            foreach (ListViewItem lvi in lviRows)
            {
                // Rows without a Tag add no IDs, so the ID array can hold fewer than two entries
                // per row.
                if (lvi.Tag != null)
                {
                    oVaultFile = (PeldaRixDll.VaultFile)lvi.Tag;
                    alIDS.Add(oVaultFile.DrawingFileID);
                    alIDS.Add(oVaultFile.MasterFileID);
                }
            }

            // The property definitions are queried for the entity class "FILE", the same class
            // passed to GetProperties below.
            Autodesk.Connectivity.WebServices.PropDef[] pDef = Vault.con.WebServiceManager.PropertyService.GetPropertyDefinitionsByEntityClassId("FILE");
            ArrayList defIDs = new ArrayList();
            foreach (Autodesk.Connectivity.WebServices.PropDef def in pDef)
            {
                if (def.SysName.Equals("Thumbnail"))
                {
                    // The Contains check keeps each definition Id once, even if several
                    // definitions with the same Id share the "Thumbnail" system name.
                    if (!defIDs.Contains(def.Id)) defIDs.Add(def.Id);
                }
            }

            // ToArray(typeof(long)) needs every element to be a boxed long. The IDs and definition
            // Ids must therefore be long values to form these arrays.
            long[] ids = (long[])(alIDS.ToArray(typeof(long)));
            long[] defids = (long[])(defIDs.ToArray(typeof(long)));
            try
            {
                // If the call throws, the exception is dropped and propInstDLL keeps whatever
                // value it held before.
                propInstDLL = Vault.con.WebServiceManager.PropertyService.GetProperties("FILE", ids, defids);
            }
            catch { }
        }
        #endregion


        #endregion

        #region LoadSettings

        /// <summary>
        /// Runs at startup. It restores window geometry and splitters, reloads the configuration,
        /// restores column widths and checkboxes, lists the Inventor projects, selects the saved
        /// tab, and then loads the Vault logins and may log in. The finally block always reveals
        /// the form and closes the splash screen, even if a step throws.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                TORDARIX_Utility.Log("Load Settings");

                // The saved location and size are applied only when both X and Y are zero or more.
                // Example: a saved point (-8, 20) leaves the default position and the default
                // size.
                if (AppSettings.frmMainLocation.X >= 0)
                {
                    if (AppSettings.frmMainLocation.Y >= 0)
                    {
                        this.Location = AppSettings.frmMainLocation;
                        this.Size = AppSettings.frmMainSize;
                        // Windows keeps a form at its MinimumSize when a smaller Size is set; Mono does not.
                        this.Size = new Size(Math.Max(this.Width, this.MinimumSize.Width), Math.Max(this.Height, this.MinimumSize.Height));
                    }
                }
                // The splitter distances are applied whether or not the window geometry was
                // restored.
                this.splitFilesTab.SplitterDistance = AppSettings.splitFilesTabSplitterDistance;
                this.splitVaultSource.SplitterDistance = AppSettings.SplitTab1SplitterDistance;





                // ReloadConfig runs before the column widths are applied.
                ReloadConfig();


                // lvwDrawings columns 0 to 3 use settings named Column1 to Column4, and
                // SaveSettings writes them under the same names, so the widths round-trip.
                this.lvwDrawings.Columns[0].Width = AppSettings.lswDrawingsColumn1;
                this.lvwDrawings.Columns[1].Width = AppSettings.lswDrawingsColumn2;
                this.lvwDrawings.Columns[2].Width = AppSettings.lswDrawingsColumn3;
                this.lvwDrawings.Columns[3].Width = AppSettings.lswDrawingsColumn4;
                this.lvwFiles.Columns[0].Width = AppSettings.lvwFilesColumn0;
                this.lvwFiles.Columns[1].Width = AppSettings.lvwFilesColumn1;
                this.lvwFiles.Columns[2].Width = AppSettings.lvwFilesColumn2;
                this.lvwFiles.Columns[3].Width = AppSettings.lvwFilesColumn3;
                this.lvwFiles.Columns[4].Width = AppSettings.lvwFilesColumn4;

                // lvwFinishedJobs columns 2 and 3 read settings named Columns3 and Columns4.
                // SaveSettings uses the same mapping, so each width still returns to its own
                // column.
                this.lvwFinishedJobs.Columns[0].Width = AppSettings.lvwFinishedJobsColumns0;
                this.lvwFinishedJobs.Columns[1].Width = AppSettings.lvwFinishedJobsColumns1;
                this.lvwFinishedJobs.Columns[2].Width = AppSettings.lvwFinishedJobsColumns3;
                this.lvwFinishedJobs.Columns[3].Width = AppSettings.lvwFinishedJobsColumns4;
                this.lvwJobList.Columns[0].Width = AppSettings.lvwJobListColumns0;
                this.lvwJobList.Columns[1].Width = AppSettings.lvwJobListColumns1;
                this.lvwJobList.Columns[2].Width = AppSettings.lvwJobListColumns2;
                this.lvwJobList.Columns[3].Width = AppSettings.lvwJobListColumns3;
                this.lvwJobList.Columns[4].Width = AppSettings.lvwJobListColumns4;



                this.floatingTooltipToolStripMenuItem.Checked = AppSettings.chkPreviewOnTheFly;

                this.chkPDF.Checked = AppSettings.PDFActivated;
                this.chkTIFF.Checked = AppSettings.TIFFActivated;
                this.chkDWG.Checked = AppSettings.DWGActivated;
                this.chkDXF.Checked = AppSettings.DXFActivated;
                this.chkCAD.Checked = AppSettings.CADActivated;
                this.chkJPEG.Checked = AppSettings.JPEGActivated;
                this.chkPrinter.Checked = AppSettings.PaperActivated;
                this.chkUnsortiert.Checked = AppSettings.bFileListUnsorted;

                // The finished-jobs list is filled once here, with null as its argument.
                SetFinishedJobsToList(null);

                // boolChecked records whether the saved project path matched one of the listed
                // projects.
                bool boolChecked = false;
                try
                {
                    TORDARIX_Utility.Log("Find Projects:");
                    TORDARIX_Utility.Log("FileLocationsFilesDir: " + _apprentice.FileLocations.FileLocationsFilesDir);
                    UpdateSplashscreen(TORDARIX_Utility.Language == "Deutsch" ? "Lade Inventor Projekte..." : "Loading Inventor Designprojects...");
                    // OfType keeps only DesignProject entries. The full file names are then logged
                    // once as a block before any list row is added.
                    string[] projects = _apprentice.DesignProjectManager.DesignProjects.OfType<Inventor.DesignProject>().Select(pr => pr.FullFileName).ToArray();
                    TORDARIX_Utility.Log("---------------------------------------------------------------------------");
                    TORDARIX_Utility.Log("Projects found (" + projects.Length + " Projects) :");
                    for (int i = 0; i < projects.Length; i++)
                    {
                        string projectFile = projects[i];
                        TORDARIX_Utility.Log(projectFile);
                    }
                    TORDARIX_Utility.Log("---------------------------------------------------------------------------");
                    for (int i = 0; i < projects.Length; i++)
                    {
                        string projectFile = projects[i];
                        // Each row shows the project name without extension. SubItems[1] holds the
                        // full path that later code reads, and the Tag "Project" marks the row's
                        // kind.
                        lvwProjects.Items.Add(System.IO.Path.GetFileNameWithoutExtension(projectFile));
                        lvwProjects.Items[lvwProjects.Items.Count - 1].SubItems.Add(projectFile);
                        lvwProjects.Items[lvwProjects.Items.Count - 1].Tag = "Project";

                        // The match is an exact string comparison. The matching row gets
                        // ImageIndex 0, the marker SaveSettings uses to find the active project,
                        // and is stored in lvwProjects.Tag, which RefreshTabFiles reads to get the
                        // search path.
                        if (AppSettings.frmAssemblyProjectPath == projectFile)
                        {
                            lvwProjects.Items[lvwProjects.Items.Count - 1].ImageIndex = 0;
                            AppSettings.frmAssemblyProjectPath = projectFile;
                            lvwProjects.Items[lvwProjects.Items.Count - 1].Selected = true;
                            lvwProjects.Tag = lvwProjects.Items[lvwProjects.Items.Count - 1];
                            boolChecked = true;

                        }
                    }

                    // With no match, the first project becomes active and its path is written back
                    // to AppSettings. If there are no projects at all, Items[0] throws, and the
                    // catch below skips the rest of the project and tab setup.
                    if (!boolChecked)
                    {
                        lvwProjects.Items[0].ImageIndex = 0;
                        AppSettings.frmAssemblyProjectPath = lvwProjects.Items[0].SubItems[1].Text;
                        lvwProjects.Items[0].Selected = true;
                        lvwProjects.Tag = lvwProjects.Items[0];
                    }
                    if (lvwProjects.SelectedItems.Count > 0)
                        lvwProjects.SelectedItems[0].EnsureVisible();

                    try
                    {
                        TORDARIX_Utility.Log("set FileLocationsfile: " + lvwProjects.SelectedItems[0].SubItems[1].Text);
                        // Points the apprentice's file locations at the selected project file. A
                        // failure is only logged, and tab setup continues.
                        _apprentice.FileLocations.FileLocationsFile = lvwProjects.SelectedItems[0].SubItems[1].Text;
                        TORDARIX_Utility.Log("set FileLocationsfile OK");
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log("Failed to set FileLocationsfile: " + ex.ToString());
                    }
                    // Calls the tab Selecting handler directly with synthetic arguments for
                    // tabProject, before the saved tab is chosen below.
                    tabContainer_Selecting(null, new TabControlCancelEventArgs(tabProject, 0, false, TabControlAction.Selecting));

                    // The four flags are tested in this order. If several are true, each
                    // TabControl_Selected call runs, but the last assignment decides which tab
                    // stays selected.
                    if (AppSettings.bProjectOriented)
                    {
                        TORDARIX_Utility.Log("tspProjectOriented.Checked = true;");
                        tabContainer.SelectedTab = this.tabProject;
                        TabControl_Selected(null, new TabControlEventArgs(tabProjectSource, 0, TabControlAction.Selected));
                    }
                    if (AppSettings.bFolderOriented)
                    {
                        TORDARIX_Utility.Log("tspFolderOriented.Checked = true;");
                        tabContainer.SelectedTab = this.tabFolder;
                        TabControl_Selected(null, new TabControlEventArgs(tabPageFiles, 0, TabControlAction.Selected));
                    }
                    if (AppSettings.VaultProject)
                    {
                        TORDARIX_Utility.Log("tspVault.Checked = true;");
                        tabContainer.SelectedTab = this.tabVault;
                        TabControl_Selected(null, new TabControlEventArgs(tabVaultSource, 0, TabControlAction.Selected));
                    }
                    if (AppSettings.bFileList)
                    {
                        TORDARIX_Utility.Log("tspFileList.Checked;");
                        tabContainer.SelectedTab = this.tabList;
                        TabControl_Selected(null, new TabControlEventArgs(tabFilelistSource, 0, TabControlAction.Selected));
                    }

                    try
                    {
                        // The folder path is restored only when it is non-empty and names an
                        // existing file or directory.
                        if (AppSettings.bFolderOriented)
                        {
                            TORDARIX_Utility.Log("Set Explorer Control for Folder Oriented to " + AppSettings.FolderOriented_Path);
                            if (AppSettings.FolderOriented_Path != "")
                            {
                                if (System.IO.File.Exists(AppSettings.FolderOriented_Path) || Directory.Exists(AppSettings.FolderOriented_Path))
                                    ctlFolderExplorer.SetSelelectedPath(AppSettings.FolderOriented_Path);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TORDARIX_Utility.Log("Exception: " + ex.ToString());
                    }
                    // The file-list path is restored only when the file-list tab ended up
                    // selected, and again only if the path exists.
                    if (SelectedTab == tabList)
                    {
                        if (AppSettings.FileList_Path != "")
                        {
                            if (System.IO.File.Exists(AppSettings.FileList_Path) || Directory.Exists(AppSettings.FileList_Path))
                                ctlFilelistExplore.SetSelelectedPath(AppSettings.FileList_Path);
                        }
                    }
                    // A chained assignment: the checkbox and the explorer's recursive search both
                    // take the saved value.
                    ctlFolderExplorer.RecursiveFileSearch = chkRecurse_Folder.Checked = AppSettings.chkRecurse_Folder;
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log("Error in find Projects: " + ex.ToString());
                }
                #region Vault Login

                try
                {
                    // The login list file always sits in the directory of the running assembly,
                    // under a fixed name.
                    string logInFile = System.IO.Path.GetDirectoryName(_assembly.Location) + "\\FX64VaultLogins.xml";
                    TORDARIX_Utility.Log("Load Vault Logins from File " + logInFile);
                    TORDARIX_Utility.LoadVaultLoginList(logInFile);
                    if (TORDARIX_Utility.VaultLoginList != null)
                    {
                        TORDARIX_Utility.Log("Vault Login");
                        // The whole login list is kept in the combo's Tag, while the combo items
                        // hold only the server addresses.
                        cmbServer.Tag = TORDARIX_Utility.VaultLoginList;// with list entries as tag for faster calling...
                        foreach (FX64VaultAccess item in TORDARIX_Utility.VaultLoginList.LogInList)
                        {
                            cmbServer.Items.Add(item.ServerAdress);
                        }
                        // An empty LastServer selects the first server. With no servers, setting
                        // SelectedIndex 0 throws, and the catch below only logs it.
                        if (TORDARIX_Utility.VaultLoginList.LastServer == "")
                        {
                            cmbServer.SelectedIndex = 0;
                        }
                        else
                        {
                            // Selects the first server whose text equals LastServer and restores
                            // that login's AutoLogin flag. If the flag is set and the button still
                            // reads "Login", the click handler is invoked directly with null
                            // arguments. If no entry matches, no server is selected.
                            for (int i = 0; i <= cmbServer.Items.Count - 1; i++)
                            {
                                if ((string)cmbServer.Items[i] == TORDARIX_Utility.VaultLoginList.LastServer)
                                {
                                    cmbServer.SelectedIndex = i;
                                    var login = TORDARIX_Utility.VaultLoginList.LogInList.FirstOrDefault(item => item.ServerAdress == TORDARIX_Utility.VaultLoginList.LastServer);
                                    if (login != null)
                                    {
                                        chkAutoLogin.Checked = login.AutoLogin;
                                    }
                                    if (chkAutoLogin.Checked && cmdLogIn.Text == "Login")
                                    {
                                        cmdLogIn_Click(null, null);
                                    }
                                    break;
                                }
                            }
                        }
                        TORDARIX_Utility.Log("Vault Login done");
                    }
                    // Windows authentication is restored even when no login list was loaded.
                    this.chkWinAuth.Checked = AppSettings.bVaultWindowsauthChecked;
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log("region Vault Login exception: " + System.Environment.NewLine + ex.ToString());
                }

                // The heartbeat is sent after the login section, still inside the outer try, so an
                // exception from it is logged by the catch below.
                TORDARIX_Utility.Log("SendHeartBeat"); SendHeartBeat(); TORDARIX_Utility.Log("SendHeartBeat done");
                #endregion
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log(ex.ToString());
            }
            finally
            {
                // The form is revealed only here, so it appears even after an exception. The
                // splash screen is closed before bLoadSettingsComplete is set.
                TORDARIX_Utility.Log("Load Settings complete");


                this.ShowInTaskbar = true;
                this.Opacity = 100;
                this.Focus();
                FX64Splasher.Close();

                // Set last, after the form is shown and the splash is closed, so a true value
                // means startup has finished.
                bLoadSettingsComplete = true;
            }
        }
        #endregion

        #region SaveSettings
        /// <summary>
        /// Mirrors LoadSettings. It captures paths, geometry, column widths, checkboxes, the active
        /// project and the active tab into AppSettings, writes the Vault login XML, and then calls
        /// AppSettings.Save.
        /// </summary>
        private void SaveSettings()
        {
            // A path is saved only for the tab that is active and only when it is non-empty.
            // Otherwise the previously saved value is kept.
            if (SelectedTab == tabFolder)
            {
                if (ctlFolderExplorer.SelectedPath != null)
                {
                    if (ctlFolderExplorer.SelectedPath != "")
                    {
                        AppSettings.FolderOriented_Path = ctlFolderExplorer.SelectedPath;
                    }
                }
            }
            if (SelectedTab == tabList)
            {
                if (ctlFilelistExplore.SelectedPath != null)
                {
                    if (ctlFilelistExplore.SelectedPath != "")
                    {
                        AppSettings.FileList_Path = ctlFilelistExplore.SelectedPath;
                    }
                }
            }

            // The project location state is recorded only while the project tab is active.
            if (SelectedTab == tabProject)
            {
                saveProjectLocationState();
            }
            AppSettings.chkRecurse_Folder = chkRecurse_Folder.Checked;

            // A minimized window's location and size are not saved, so the last normal geometry
            // survives.
            if (this.WindowState != FormWindowState.Minimized)
            {

                AppSettings.frmMainLocation = this.Location;
                AppSettings.frmMainSize = this.Size;
            }
            // Uses the same column-to-setting mapping as LoadSettings, so each width returns to
            // its column on the next start.
            AppSettings.lvwFilesColumn0 = this.lvwFiles.Columns[0].Width;
            AppSettings.lvwFilesColumn1 = this.lvwFiles.Columns[1].Width;
            AppSettings.lvwFilesColumn2 = this.lvwFiles.Columns[2].Width;
            AppSettings.lvwFilesColumn3 = this.lvwFiles.Columns[3].Width;
            AppSettings.lvwFilesColumn4 = this.lvwFiles.Columns[4].Width;

            AppSettings.lvwFinishedJobsColumns0 = this.lvwFinishedJobs.Columns[0].Width;
            AppSettings.lvwFinishedJobsColumns1 = this.lvwFinishedJobs.Columns[1].Width;
            AppSettings.lvwFinishedJobsColumns3 = this.lvwFinishedJobs.Columns[2].Width;
            AppSettings.lvwFinishedJobsColumns4 = this.lvwFinishedJobs.Columns[3].Width;

            AppSettings.lvwJobListColumns0 = this.lvwJobList.Columns[0].Width;
            AppSettings.lvwJobListColumns1 = this.lvwJobList.Columns[1].Width;
            AppSettings.lvwJobListColumns2 = this.lvwJobList.Columns[2].Width;
            AppSettings.lvwJobListColumns3 = this.lvwJobList.Columns[3].Width;
            AppSettings.lvwJobListColumns4 = this.lvwJobList.Columns[4].Width;

            AppSettings.lswDrawingsColumn1 = this.lvwDrawings.Columns[0].Width;
            AppSettings.lswDrawingsColumn2 = this.lvwDrawings.Columns[1].Width;
            AppSettings.lswDrawingsColumn3 = this.lvwDrawings.Columns[2].Width;
            AppSettings.lswDrawingsColumn4 = this.lvwDrawings.Columns[3].Width;

            AppSettings.chkPreviewOnTheFly = floatingTooltipToolStripMenuItem.Checked;

            AppSettings.PaperActivated = this.chkPrinter.Checked;
            AppSettings.PDFActivated = this.chkPDF.Checked;
            AppSettings.TIFFActivated = this.chkTIFF.Checked;
            AppSettings.DWGActivated = this.chkDWG.Checked;
            AppSettings.DXFActivated = this.chkDXF.Checked;
            AppSettings.CADActivated = this.chkCAD.Checked;
            AppSettings.JPEGActivated = this.chkJPEG.Checked;

            // The row with ImageIndex 0 is the active project. If several rows carry it, the last
            // one wins. If none does, the saved path is left unchanged.
            foreach (ListViewItem lvi in lvwProjects.Items)
            {
                if (lvi.ImageIndex == 0)
                    AppSettings.frmAssemblyProjectPath = lvi.SubItems[1].Text;
            }

            // Each flag is derived from the single selected tab, so at most one of these and
            // VaultProject is true. LoadSettings then restores exactly one tab.
            AppSettings.bProjectOriented = SelectedTab == tabProject;
            AppSettings.bFolderOriented = SelectedTab == tabFolder;
            AppSettings.bFileList = SelectedTab == tabList;

            // The selected Vault folder is recorded before the logins file is written.
            if (SelectedTab == tabVault)
            {
                // Writes the selected folder into the matching entry of the in-memory login list,
                // which SaveVaultLoginList below persists.
                SaveSelectedVaultPath();
                AppSettings.VaultProject = true;
            }
            else
            {
                AppSettings.VaultProject = false;
            }

            //get last selected server for vault login
            if (TORDARIX_Utility.VaultLoginList != null)
            {
                // LastServer stores the combo's text, which LoadSettings later compares against
                // each server address to reselect it.
                TORDARIX_Utility.VaultLoginList.LastServer = cmbServer.Text;
                string logInFile = System.IO.Path.GetDirectoryName(_assembly.Location) + "\\FX64VaultLogins.xml";
                TORDARIX_Utility.Log("Save Vault Logins to File " + logInFile);
                TORDARIX_Utility.SaveVaultLoginList(logInFile); //save new changes in settings
            }

            AppSettings.bVaultWindowsauthChecked = this.chkWinAuth.Checked;

            this.AppSettings.splitFilesTabSplitterDistance = this.splitFilesTab.SplitterDistance;
            this.AppSettings.SplitTab1SplitterDistance = this.splitVaultSource.SplitterDistance;
            this.AppSettings.bFileListUnsorted = this.chkUnsortiert.Checked;

            // All AppSettings changes made above persist only through this call.
            AppSettings.Save();
        }
        #endregion

        /// <summary>
        /// Stores a location-state entry for the project in FileLocationsFile. The first existing
        /// entry for that project is replaced by a new entry with an empty cLocationStates list,
        /// and the whole collection is written back to AppSettings.
        /// </summary>
        private void saveProjectLocationState()
        {
            PeldaRixDll.AllProjectLocationStates allLocationStates = AppSettings.ProjectOriented_LocationStates;

            // Both the container and its inner list are created on first use, so the code below
            // never sees null.
            if (allLocationStates == null)
                allLocationStates = new PeldaRixDll.AllProjectLocationStates();

            if (allLocationStates.cAllLocationStates == null)
            {
                allLocationStates.cAllLocationStates = new List<ProjectLocationStates>();
            }

            // Entries are matched by exact project path, and only the first match is removed
            // before the new entry is added.
            var existingState = allLocationStates.cAllLocationStates.FirstOrDefault(s => s.project == _apprentice.FileLocations.FileLocationsFile);
            if (existingState != null)
            {
                allLocationStates.cAllLocationStates.Remove(existingState);
            }

            var projectLocationStates = new ProjectLocationStates();
            projectLocationStates.project = _apprentice.FileLocations.FileLocationsFile;
            List<ProjectLocationState> cLocationStates = new List<ProjectLocationState>();
            projectLocationStates.cLocationStates = cLocationStates;

            allLocationStates.cAllLocationStates.Add(projectLocationStates);
            AppSettings.ProjectOriented_LocationStates = allLocationStates;
        }

        /// <summary>
        /// Adds one state per node in depth-first pre-order, each parent before its children.
        /// Example: root A with children B and C, where B has child D, gives A, B, D, C.
        /// </summary>
        private void recurseProjectTreeView(ref List<PeldaRixDll.ProjectLocationState> list, System.Windows.Forms.TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                list.Add(new ProjectLocationState(treeNode.Text, treeNode.Checked, treeNode.IsExpanded));
                if (treeNode.Nodes.Count > 0)
                {
                    recurseProjectTreeView(ref list, treeNode.Nodes);
                }
            }
        }

        #region RefreshTabFiles
        /// <summary>
        /// Starts the file search for whichever tab is selected. The project tab builds the tree
        /// and starts GetDrawingFiles. The folder tab re-applies its path. The file-list tab starts
        /// GetDrawingFiles. The Vault tab loads assembly components for the selected .iam or .ipt
        /// files.
        /// </summary>
        private void RefreshTabFiles()
        {
            // abortbutton anzeigen
            cmdAbortSearch.Visible = true;

            if (SelectedTab == tabProject)
            {
                // lvwProjects.Tag holds the active project row set in LoadSettings, and
                // SubItems[1] is its full path.
                ListViewItem lvi = (ListViewItem)lvwProjects.Tag;
                _searchPath = lvi.SubItems[1].Text;
                try
                {
                    // The column headers are taken from the language resources under these keys.
                    lvwDrawings.Columns[1].Text = _myLanguage.GetString("Blätter");
                    lvwDrawings.Columns[2].Text = _myLanguage.GetString("Format");
                    lvwDrawings.Columns[3].Text = _myLanguage.GetString("Orientation");
                    trvAssembly.Dock = System.Windows.Forms.DockStyle.Fill;
                    trvAssembly.BringToFront();
                    timerThreads.Enabled = true;
                    trvAssembly.Nodes.Clear();
                    // The UI thread pumps messages until BuildTree ends, so the tree is complete
                    // before GetDrawingFiles starts. That second thread is not waited for.
                    tBuildTree = new Thread(BuildTree);
                    tBuildTree.Start();
                    while (tBuildTree.IsAlive)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    lvwDrawings.Items.Clear();

                    tGetDrawingFiles = new Thread(GetDrawingFiles);
                    tGetDrawingFiles.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                // The Tag receives _assemblyFile as it is at this moment, right after
                // GetDrawingFiles has started.
                lvwDrawings.Tag = _assemblyFile;
            }

            if (SelectedTab == tabFolder)
            {
                // Leaving the project view keeps the current assembly in tabProject.Tag, clears
                // _assemblyFile and stops timerThreads.
                tabProject.Tag = _assemblyFile;
                _assemblyFile = "";
                timerThreads.Enabled = false;

                if (ctlFolderExplorer.SelectedPath != "")
                {
                    // Re-applies the explorer's current path to itself, but only when it is
                    // non-empty.
                    ctlFolderExplorer.SetSelelectedPath(ctlFolderExplorer.SelectedPath);
                }
            }

            if (SelectedTab == tabList)
            {
                tabProject.Tag = _assemblyFile;
                _assemblyFile = "";
                timerThreads.Enabled = false;
                try
                {
                    lvwDrawings.Items.Clear();
                    tGetDrawingFiles = new Thread(GetDrawingFiles);
                    tGetDrawingFiles.Start();


                    cmdAbortSearch.Visible = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                // The drawing list is tagged with the file-list path, just as the project view
                // tags it with the assembly.
                lvwDrawings.Tag = _fileListPath;
            }



            if (SelectedTab == tabVault)
            {
                // Only the first selected item's text is checked, case-insensitively, for an "iam"
                // or "ipt" ending. The Tags of all selected items are then cast to Vault File, so
                // every selected row must carry one.
                if ((lvwFiles.SelectedItems.Count > 0) && (lvwFiles.SelectedItems[0].Text.ToLower().EndsWith("iam") || lvwFiles.SelectedItems[0].Text.ToLower().EndsWith("ipt")))
                {
                    oAsmFileDLLs = (from item in lvwFiles.SelectedItems.OfType<ListViewItem>()
                                    select item.Tag).Cast<Autodesk.Connectivity.WebServices.File>().ToList();

                    trvAssembly.Nodes.Clear();
                    tGetAssemblyComponents = new Thread(GetAssemblyComponentsDLL);
                    tGetAssemblyComponents.Start();
                    while (tGetAssemblyComponents.IsAlive) System.Windows.Forms.Application.DoEvents();
                }
            }
        }
        #endregion

        #region SaveLoginData
        /// <summary>
        /// Builds a login from the form fields, with no user name or password when Windows
        /// authentication is checked. An existing entry for the same server address gets all its
        /// fields overwritten; otherwise the login is appended. The file itself is written later by
        /// SaveSettings.
        /// </summary>
        private void SaveLogInData()
        {
            try
            {
                bool found = false;
                //save user, password for a vault server:
                PeldaRixDll.FX64VaultAccess vaultLogIn;

                if (this.chkWinAuth.Checked)
                {
                    vaultLogIn = new PeldaRixDll.FX64VaultAccess(this.cmbServer.Text, cmbVault.Text, this.chkAutoLogin.Checked);
                }
                else
                {
                    vaultLogIn = new PeldaRixDll.FX64VaultAccess(this.cmbServer.Text, this.txtUser.Text, this.txtPassword.Text, cmbVault.Text, this.chkAutoLogin.Checked);
                }


                if (TORDARIX_Utility.VaultLoginList == null)  // at first: Is there existing any login data yet?
                    TORDARIX_Utility.VaultLoginList = new PeldaRixDll.FX64VaultLoginList(); // no? Than start with life login list.

                foreach (PeldaRixDll.FX64VaultAccess item in TORDARIX_Utility.VaultLoginList.LogInList)   // now check every login
                {
                    if (item.ServerAdress == vaultLogIn.ServerAdress)  // only one login per vault server is allowed so far
                    {
                        item.UserName = vaultLogIn.UserName;
                        item.Password = vaultLogIn.Password;
                        item.WindowsAuthentication = vaultLogIn.WindowsAuthentication;
                        item.Vault = vaultLogIn.Vault;
                        item.AutoLogin = vaultLogIn.AutoLogin;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    TORDARIX_Utility.VaultLoginList.LogInList.Add(vaultLogIn);  // add new login only, if name and server didn't exist yet
            }
            catch (Exception ee)
            {
                // Any failure is logged, and the login list keeps whatever changes were made
                // before it.
                TORDARIX_Utility.Log("SaveLogInData(): /t" + ee.ToString());
            }
        }
        #endregion

        #region SaveSelectedVaultPath
        /// <summary>
        /// Builds the same login object as SaveLogInData and stores the selected Vault folder's
        /// FullPath in every list entry whose equals method accepts it. Nothing is stored when
        /// trvFolders is empty, and any exception, such as from a null SelectedNode, is dropped.
        /// </summary>
        private void SaveSelectedVaultPath()
        {
            try
            {
                PeldaRixDll.FX64VaultAccess vaultLogIn;

                if (this.chkWinAuth.Checked)
                {
                    vaultLogIn = new PeldaRixDll.FX64VaultAccess(this.cmbServer.Text, this.cmbVault.Text, this.chkAutoLogin.Checked);
                }
                else
                {
                    vaultLogIn = new PeldaRixDll.FX64VaultAccess(this.cmbServer.Text, this.txtUser.Text, this.txtPassword.Text, this.cmbVault.Text, this.chkAutoLogin.Checked);
                }

                if (TORDARIX_Utility.VaultLoginList == null)  // at first: Is there existing any login data yet?
                    TORDARIX_Utility.VaultLoginList = new PeldaRixDll.FX64VaultLoginList(); // no? Than start with life login list.

                foreach (PeldaRixDll.FX64VaultAccess item in TORDARIX_Utility.VaultLoginList.LogInList)   // now check every login
                {
                    if (item.equals(vaultLogIn))
                    {
                        if (this.trvFolders.Nodes.Count > 0)
                        {
                            TreeNode node = this.trvFolders.SelectedNode;
                            item.LastSelectedPath = node.FullPath;
                        }
                    }
                }


            }
            catch { }
        }
        #endregion

        #region StopThreads
        /// <summary>
        /// Aborts the drawing-file, reference-compare and tree-building threads. Each abort has its
        /// own try, so a failure on one thread does not stop the others from being aborted.
        /// </summary>
        private void StopThreads()
        {
            try
            {
                try
                {
                    if (tGetDrawingFiles != null)
                        if (tGetDrawingFiles.IsAlive)
                            tGetDrawingFiles.Abort();
                }
                catch { }

                try
                {
                    if (tCompareReferences != null)
                        if (tCompareReferences.IsAlive)
                            tCompareReferences.Abort();
                }
                catch { }

                try
                {
                    if (tBuildTree != null)
                        if (tBuildTree.IsAlive)
                            tBuildTree.Abort();
                }
                catch { }
            }
            catch { }

        }
        #endregion
    }
}
