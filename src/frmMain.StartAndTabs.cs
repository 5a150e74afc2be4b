/*
 * Runs the main window's startup, command-line handling and tab switching. The constructor creates
 * the apprentice server, closes the application if it cannot be created or reports an unsupported
 * major version, then sets culture and reads flags from Config\TORDARIX.ini. OnShown calls
 * DlgShown to load settings and hook the status watcher, then passes stored arguments to
 * SetNewArgs: a .ipj project with an optional .iam, .idw or .dwg second argument, or a .txt file
 * list. The Set*Oriented methods and SetFileList switch tabs, share lvwDrawings and relabel its
 * columns; the vault view adds a sixth column that the project and folder views remove. Two timers
 * chain worker threads: timerJobStarting starts GetDrawingFiles and enables timerThreads, which
 * starts CompareReferences once the drawing and tree threads have both ended.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using FX64Lic;
using PeldaRix.Dialogs;
using PeldaRix.Properties;
using PeldaRixDll;


namespace PeldaRix
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set elsewhere while a tree node is being selected; nothing here reads or writes it.
        /// </summary>
        private bool bSelectingNode = false;
        private List<string> sLastSelectedVaultFolder = new List<string>();
        private List<string> sComponentsPaths = new List<string>();
        private FileAndReference myFileAndReference = null;
        private Thread tGetImageProperties = null;
        private int trvAssemlbyNodesCount = 0;
        private Inventor.ApprenticeServerComponent _apprentice = null;
        private ListViewItem myLastMouseOverItem = new ListViewItem();
        private FX64AutoConverterSettings _converterSettings = null;
        private PeldaRix.Properties.Settings _appSettings = null;
        /// <summary>
        /// Full path of the current assembly; an empty string means none is chosen.
        /// timerThreads_Tick starts reference comparison only when it is non-empty, and each tab
        /// switch except the folder view clears it.
        /// </summary>
        private string _assemblyFile = string.Empty;
        /// <summary>
        /// Vault file ID of the current assembly; -1 means none, and SetVaultOriented resets it to
        /// that value.
        /// </summary>
        private long _vaultAssemblyFileID = -1L;
        private string _fileListPath = string.Empty;
        private string _searchPath = string.Empty;
        private bool _clientClosed = false;
        private Job oNewJob = null;
        private Job oCurrentJob = null;
        private List<Job> oUnfinishedJobs = new List<Job>();
        /// <summary>
        /// Default output folder, used until settings replace it.
        /// </summary>
        private string _targetFolder = "C:\\DATA\\";
        private FX64Path _fx64Path = new FX64Path();
        private Array projectPaths = new string[0];
        private int _workgroupCounter = 0;
        private string[] _workgroupNames = new string[0];
        private string[] _workgroupPaths = new string[0];
        private string _projectFile = string.Empty;
        private string _serverExchangeFolder = string.Empty;
        private bool ReadExtraInfo = false;
        private bool bSearchDWG = true;
        private Thread tPreviewThread = null;
        private Thread tJobStarting = null;
        private List<string> _drawingFiles = null;
        private FileAndReference _currentFileAndReference = null;
        private List<FileAndReference> _drawingReferences = new List<FileAndReference>();
        private int _nodesCount = 0;
        private int _currentNodeIndex = 0;
        private FX64JobReport _reportClass = null;
        private bool bFastSearch = false;
        private bool bSearchComponentPaths = false;
        private bool bFileNameEqual = false;
        private bool bSearchOnlyTopLevel = false;
        private FX64_Vault _vault = null;
        private bool bCheckForCheckedOutVaultFiles = true;
        private string sTrialMessageSelectFunctions = "";
        private string sTrialMessageCheckItems = "";
        private string sSpecialCase = "";
        private string sMsgPopUpFileWarning = "";
        private string sMsgPopUpFileSuccess = "";
        private string sMsgPopUpFileFailed = "";
        private string sMsgPopUpFolderOpen = "";
        private bool bUseProjectPropertySubfolders = false;
        /// <summary>
        /// Command-line arguments kept by the constructor and replaced by SetNewArgs;
        /// checkActiveDrawing reads entry 1 as the drawing name to check.
        /// </summary>
        private string[] _args = null;
        private bool autoShutDown = false;
        private bool useSubfolder = false;
        /// <summary>
        /// While false, SetNewArgs only stores recognised arguments and does not act on them.
        /// </summary>
        private bool bLoadSettingsComplete = false;
        /// <summary>
        /// Lock object for the server list, used elsewhere in the class.
        /// </summary>
        private object ServerListLock = new object();
        private List<string> nameFilter = null;
        private long lastread = -1L;
        private string previousMessage = "";
        private object readLock = new object();
        private List<string> allTargetFolders = null;
        private bool bIxsaliaCustomization = false;
        private bool _bFileListAppend = false;
        private TabPage _selectedTab = null;
        private frmSoftwareInformation infoDialog = null;
        private FX64Lic.FX64Lic currentLic = null;
        private frmSearchVault searchVault = null;
        internal List<string> PreselectFiles = null;
        private IContainer components = null;

        /// <summary>
        /// Builds the window only when an apprentice server with a supported version can be
        /// created; on any other outcome it logs, closes the form, exits the application and
        /// returns before InitializeComponent runs.
        /// </summary>
        internal frmMain(string[] args)
        {
            
            TORDARIX_Utility.Log("frmMain _apprentice = new Inventor.ApprenticeServerComponent()");
            try
            {
                // Creation can throw when no suitable installation is registered; the catch leaves
                // _apprentice null, and the check below turns that into a message and an exit.
                this._apprentice = new Inventor.ApprenticeServerComponentClass();
            }
            catch (Exception ex)
            {
                this._apprentice = null;
                TORDARIX_Utility.Log(" _apprentice == null !!!!");
                TORDARIX_Utility.Log("Exception: " + ex.ToString());
            }
            TORDARIX_Utility.Log("frmMain _apprentice = new Inventor.ApprenticeServerComponent() complete");


            this._args = args;
            try
            {
                var message = "";
                if (this._apprentice == null)
                {
                    {

                        message = (TORDARIX_Utility.Language == "Deutsch")
                            ? "PeldaRix benötigt Autodesk Inventor oder Autodesk Inventor View um zu funktionieren."
                            : "PeldaRix requires Autodesk Inventor or Autodesk Inventor View to work.";
                        // The splash dialog is the owner, so the message appears above the splash
                        // screen and not behind it.
                        MessageBox.Show(FX64Splasher.oSplashDialog, message, @"PeldaRix 2022", MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
                        this.Close();
                        Application.Exit();
                        return;
                    }
                }

                // Only major versions 19 through 26 inclusive are accepted; any other value shows
                // the message and ends startup.
                if (_apprentice.SoftwareVersion.Major < 19 ||
                    _apprentice.SoftwareVersion.Major > 26)
                {
                    message = (TORDARIX_Utility.Language == "Deutsch")
                        ? "Diese Version von PeldaRix unterstützt Autodesk Inventor (oder Inventor View) Versionen 2015 - 2022."
                        : "This Version of PeldaRix supports Autodesk Inventor or Autodesk Inventor View Versions 2015 - 2022";
                    MessageBox.Show(FX64Splasher.oSplashDialog, message, @"PeldaRix 2022", MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                    this.Close();
                    Application.Exit();
                    return;
                }

                UpdateSplashscreen(this._statusInitComponentsText);
            }
            catch (Exception exception)
            {
                TORDARIX_Utility.Log("frmMain Exception: " + exception.ToString());
                this.Close();
                Application.Exit();
                return;
            }
            TORDARIX_Utility.Log("frmMain InitializeComponent();");
            this.InitializeComponent();
            TORDARIX_Utility.Log("frmMain InitializeComponent();");
            // The trial label is visible only in trial mode; its text follows the language
            // setting.
            this.lblDemo.Visible = TORDARIX_Utility.bIsTrial;
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                this.lblDemo.Text = "Testversion";
            }
            else
            {
                this.lblDemo.Text = "Trial Version";
            }

            TORDARIX_Utility.Log("this.Cursor = Cursors.WaitCursor;");
            // The wait cursor stays until DlgShown resets it in its finally block.
            this.Cursor = Cursors.WaitCursor;

            TORDARIX_Utility.Log("FX64Splasher.Status = _statusInitLanguageText;");
            UpdateSplashscreen(this._statusInitLanguageText);

            // German sets de-DE for culture and UI culture and switches all three explorer
            // controls to German; every other language setting gets en-GB and leaves the explorers
            // at their default display language.
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                var thread = Thread.CurrentThread;
                var newCi = new CultureInfo("de-DE");
                Application.CurrentCulture = newCi;
                thread.CurrentUICulture = newCi;
                this.ctlFilelistExplore.DisplayLanguage =
                    TORDARIX_Explorer.TORDARIX_Explorercontrol.DisplayLanguageEnum.German;
                this.ctlFolderExplorer.DisplayLanguage = TORDARIX_Explorer.TORDARIX_Explorercontrol.DisplayLanguageEnum.German;
                this.ctlProjectExplorer.DisplayLanguage =
                    TORDARIX_Explorer.TORDARIX_Explorercontrol.DisplayLanguageEnum.German;
            }
            else
            {
                var thread = Thread.CurrentThread;
                var newCi = new CultureInfo("en-GB"); 
                Application.CurrentCulture = newCi;
                thread.CurrentUICulture = newCi;
            }

            // The localization object must exist before InitializeLanguage, which applies the
            // texts for the chosen language.
            this._myLanguage = new Localization();
            this.InitializeLanguage();


            // The config file sits in a Config folder next to the executable. Only the exact
            // lowercase string "true" enables the flag; a missing key or "True" leaves it false.
            var bSetting =
                TORDARIX_Utility.getConfigKey(
                    "Misc",
                    "ProjectProperySubfolders",
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
                    "\\Config\\TORDARIX.ini",
                    "");
            this.bUseProjectPropertySubfolders = (bSetting == "true");
            this._assembly = Assembly.GetExecutingAssembly();


            // Same file and the same case-sensitive "true" test. Because the field starts as true,
            // a missing key turns the check off.
            this.bCheckForCheckedOutVaultFiles = TORDARIX_Utility.getConfigKey(
                    "VaultJobs",
                    "OnlyCheckedInFiles",
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Config\TORDARIX.ini"),
                    "")
                .Equals("true");

            // The raw value is kept as read; an absent key gives the empty default.
            this.sSpecialCase =
                TORDARIX_Utility.getConfigKey(
                    "Extension",
                    "SpecialCase",
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Config\TORDARIX.ini"),
                    "");
        }
        
        
        /// <summary>
        /// The extension of args[0], compared case-insensitively, picks the action. For .ipj the
        /// second argument picks a follow-up by suffix: "iam" opens an assembly, "idw" or "dwg" a
        /// drawing. For example {"C:\P\a.ipj", "C:\P\b.idw"} calls setActiveProject and then
        /// setActiveDrawing. For .txt the file list is loaded. An empty array, an empty first entry
        /// or any other extension leaves _args unchanged and does nothing.
        /// </summary>
        internal void SetNewArgs(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0] != "")
                {
                    if (Path.GetExtension(args[0]).ToLower().Equals(".ipj"))
                    {
                        this._args = args;
                        // Before settings have loaded the arguments are only stored; OnShown calls
                        // this method again with the stored array.
                        if (this.bLoadSettingsComplete)
                        {
                            if (this._args.Length > 0)
                            {
                                if (this._args[0] != "" && this._args[0].ToLower().EndsWith("ipj"))
                                {
                                    this.setActiveProject(this._args[0]);
                                }

                                // The second argument is tested with EndsWith and no dot, so any
                                // name ending in those letters qualifies.
                                if (this._args.Length > 1 && this._args[1] != "" &&
                                    this._args[1].ToLower().EndsWith("iam"))
                                {
                                    this.setMainAssembly(this._args[1]);
                                }
                                else if (this._args.Length > 1 && this._args[1] != "" &&
                                         (this._args[1].ToLower().EndsWith("idw") ||
                                          this._args[1].ToLower().EndsWith("dwg")))
                                {
                                    this.setActiveDrawing(this._args[1]);
                                }
                            }
                        }
                    }
                    else if (Path.GetExtension(args[0]).ToLower().Equals(".txt"))
                    {
                        this._args = args;
                        if (this.bLoadSettingsComplete)
                        {
                            setNewFileList(this._args);
                        }
                    }
                }
            }
        }
        #region Project

        /// <summary>
        /// Makes the given .ipj the apprentice's project file, selects its row in lvwProjects and
        /// opens the project tab. A file that does not exist is only logged.
        /// </summary>
        private void setActiveProject(string ProjectFile)
        {
            if (File.Exists(ProjectFile))
            {
               this._apprentice.FileLocations.FileLocationsFile = ProjectFile;
                this.lvwProjects.SelectedIndices.Clear();
                var index = 0;
                // Rows are matched on the exact path text in sub-item 1. When no row matches,
                // First throws and the catch falls back to row 0, so the first listed project gets
                // selected.
                try { index = this.lvwProjects.Items.OfType<ListViewItem>().First(
                    item => item.SubItems[1].Text == ProjectFile).Index; }
                catch { index = 0; }
                this.lvwProjects.SelectedIndices.Add(index);
                this.lvwProjects.EnsureVisible(index);
                this.SelectedTab = this.tabProject;
                // SetActiveProject reads SelectedItems[0], so the selection added above must come
                // first; it sets the project file again from that row and points the project
                // explorer at its workspace.
                this.SetActiveProject();
                // The double-click handler runs only when SelectedTab reads back as the project
                // tab after the assignment.
                if (this.SelectedTab == this.tabProject) this.lvwProjects_DoubleClick(null, null);
            }
            else
            {
                TORDARIX_Utility.Log("setActiveProject cancelled. File not found: " + ProjectFile);
            }
        }

        /// <summary>
        /// Opens the project tab, runs the project double-click, then records the assembly path,
        /// shows it in the status label and selects its row in the project explorer. A missing file
        /// is only logged. The finally block logs the path on every outcome.
        /// </summary>
        private void setMainAssembly(string AssemblyFilePath)
        {
            try
            {
                if (File.Exists(AssemblyFilePath))
                {
                    this.tabContainer.SelectedTab = this.tabProject;
                    this.lvwProjects_DoubleClick(null, null);
                    this._assemblyFile = AssemblyFilePath;
                    this.tspLabel1.Text = this._assemblyFile;
                    this.ctlProjectExplorer.SetSelelectedPath(this._assemblyFile);
                    try
                    {
                        // Rows are matched on file name only. When none matches, FirstOrDefault
                        // yields null, the next line throws, and the inner catch logs that the
                        // file could not be selected.
                        var fatherNode = this.ctlProjectExplorer.lvwFiles.Items.OfType<ListViewItem>()
                            .FirstOrDefault(item => item.Text == Path.GetFileName(this._assemblyFile));
                        fatherNode.Selected = true;
                    }
                    catch
                    {
                        TORDARIX_Utility.Log("could not select file: " + this._assemblyFile);
                    }
                }
                else
                {
                    TORDARIX_Utility.Log("setMainAssembly cancelled. File not found: " + AssemblyFilePath);
                }
            }
            catch (Exception exception)
            {
                TORDARIX_Utility.Log(exception.ToString());
            }
            finally
            {
                
                TORDARIX_Utility.Log("setMainAssembly - AssemblyFilePath: " + AssemblyFilePath);
            }
        }
        /// <summary>
        /// Depth-first search by exact node text. The first match is expanded but not selected.
        /// Because bFound is passed by ref, every level of the recursion sees it and stops looping
        /// once a match has been found.
        /// </summary>
        private void recurseSelectRepository(string repo, TreeNodeCollection treeNodeCollection, ref bool bFound)
        {
            foreach (TreeNode tn in treeNodeCollection) //Child Nodes
            {
                if (bFound) return;
                if (tn.Text == repo)
                {
                    tn.Expand();
                    bFound = true;
                    return;
                }


                if (tn.Nodes != null && tn.Nodes.Count > 0)
                {
                    recurseSelectRepository(repo, tn.Nodes, ref bFound);
                    if (bFound) return;
                }
            }
        }

        /// <summary>
        /// Opens the folder tab and, when the explorer then reports at least one selected file,
        /// moves on as if Next had been pressed. Exceptions are shown in a message box.
        /// </summary>
        private void setActiveDrawing(string DrawingFilePath)
        {
            try
            {
                this.tabContainer.SelectedTab = this.tabFolder;
                // The folder explorer is the folder tab's drawing list: it opens the drawing's
                // folder with the drawing checked, and the job page follows.
                this.ctlFolderExplorer.SetSelelectedPath(DrawingFilePath);
                if (this.ctlFolderExplorer.SelectedFiles.Count > 0) this.cmdNext_Click(null, null);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        /// <summary>
        /// Handler for getDrawingsFinished, which may be raised off the UI thread, so the check is
        /// marshalled with Invoke. Invoke waits until checkActiveDrawing returns, and the handler
        /// then unsubscribes itself so that one subscription leads to one check.
        /// </summary>
        private void setActiveListViewWhenGetDrawingsFinished()
        {
            this.Invoke(new Action(() => this.checkActiveDrawing()));
            this.getDrawingsFinished -= this.setActiveListViewWhenGetDrawingsFinished;
        }

        /// <summary>
        /// Every lvwDrawings row whose text equals _args[1], ignoring case, is selected, checked
        /// and scrolled into view, not only the first. If at least one matched, Next is pressed
        /// through Invoke. When _args has fewer than two entries the index throws and the empty
        /// catch ends the method silently.
        /// </summary>
        private void checkActiveDrawing()
        {
            try
            {
                var bFoundIt = false;
                foreach (ListViewItem item in this.lvwDrawings.Items)
                {
                    if (item.Text.ToLower() == this._args[1].ToLower())
                    {
                        item.Selected = true;
                        item.Checked = true;
                        item.EnsureVisible();
                        bFoundIt = true;
                    }
                }

                if (bFoundIt)
                {
                    this.Invoke(new Action(() => this.cmdNext_Click(null, null)));
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Filelist

        /// <summary>
        /// args[0] is the list file and is shown in the file-list explorer. A second argument of
        /// "append", ignoring case, sets bFileListAppend; no other value changes it. The list tab
        /// and its first inner page are then brought forward, and exceptions are shown in a message
        /// box.
        /// </summary>
        private void setNewFileList(string[] args)
        {
            try
            {
                this._fileListPath = args[0];
                this.ctlFilelistExplore.SetSelelectedPath(args[0]);
                if (args.Length > 1)
                {
                    if (args[1].ToLower() == "append")
                    {
                        this.bFileListAppend = true;
                    }
                }

                this.tabContainer.SelectedTab = this.tabList;
                this.tabctlFilelist.SelectedIndex = 0;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.ToString());
            }
        }

        #endregion

        #region Vault



        /// <summary>
        /// Invoke blocks the calling thread until RefreshButtonClick has finished on the UI thread.
        /// </summary>
        private void RefreshVaultTab()
        {
            this.Invoke(new DelegateRefreshButtonClick(this.RefreshButtonClick));
        }

        #endregion
       

        #region FrmMain

        /// <summary>
        /// The two picture boxes and two full-name labels are moved to -1000,-1000, outside the
        /// visible area, before LoadForm runs.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            TORDARIX_Utility.Log("frmMain_Load");
            this.Invalidate();

            this.pictureBox2.Location = new Point(-1000, -1000);
            this.pictureBox3.Location = new Point(-1000, -1000);
            this.labPartFullName.Location = new Point(-1000, -1000);
            this.labDrawingFullName.Location = new Point(-1000, -1000);
            LoadForm();
            TORDARIX_Utility.Log("frmMain_Load complete");
    }

    /// <summary>
    /// Settings are loaded in DlgShown before the stored arguments are applied; SetNewArgs only
    /// stores them unless bLoadSettingsComplete is already true. SetForegroundWindow brings the
    /// window to the front when another process started it.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        this.DlgShown();
        frmMain.SetForegroundWindow((int)this.Handle); //set us back in focus after being called
        if (this._args != null && this._args.Length > 0)
        {
            this.SetNewArgs(this._args);
        }
    }

        /// <summary>
        /// Loads settings and subscribes to the status-message watcher's Created event. Any
        /// exception is only logged, and the finally block always restores the cursor set in the
        /// constructor and activates the window.
        /// </summary>
        private void DlgShown()
        {
            try
            {
                TORDARIX_Utility.Log("frmMain_Shown");
                UpdateSplashscreen(this._statusCheckLicenceText);
                LoadSettingsThread();
          
                TORDARIX_Utility.Log("Initializing Status/Message Monitoring...");
                UpdateSplashscreen(TORDARIX_Utility.Language == "Deutsch"
                    ? "Initialisiere Stapelverarbeitungssystem"
                    : "Initializing Batch Processing System");
                // The handler is attached only after LoadSettingsThread has returned.
                this.fswStatusMessageWatcher.Created += this.fswStatusMessageWatcher_Created;
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log(ex.ToString());
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.Activate();
            }
        }

    /// <summary>
    /// _clientClosed is set first. A failure in SaveSettings is shown but does not prevent
    /// StopThreads, and anything thrown after that is swallowed so closing cannot be stopped by an
    /// exception.
    /// </summary>
    private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
    {
        try
        {
            _clientClosed = true;
            try
            {
                SaveSettings();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            StopThreads();
        }
        catch
        {
        }
    }

    private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link's LinkData, converted to a string, is the file name the new process starts.
            new Process
            {
                StartInfo = { FileName = Convert.ToString(e.Link.LinkData) }
            }.Start();
        }

        /// <summary>
        /// Polls until both worker threads exist and have ended and an assembly is set. It then
        /// starts CompareReferences on a new thread, disables itself so the comparison starts once,
        /// and ends the tree's update. While either thread is still null it just keeps ticking.
        /// </summary>
        private void timerThreads_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.tGetDrawingFiles != null && this.tBuildTree != null)
                {
                    if (!this.tGetDrawingFiles.IsAlive && !this.tBuildTree.IsAlive && this._assemblyFile != "")
                    {
                        this.tCompareReferences = new Thread(this.CompareReferences);
                        this.tCompareReferences.Name = "CompareReference";
                        this.tCompareReferences.Start();
                        this.timerThreads.Enabled = false;
                        this.trvAssembly.EndUpdate();
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Starts GetDrawingFiles on its own thread, disables itself so it fires once, and hands
        /// over to timerThreads, which waits for that thread and tBuildTree to end.
        /// </summary>
        private void timerJobStarting_Tick(object sender, EventArgs e)
        {
            this.tGetDrawingFiles = new Thread(this.GetDrawingFiles);
            this.tGetDrawingFiles.Name = "GetDrawingFiles";
            this.tGetDrawingFiles.Start();
            this.timerJobStarting.Enabled = false;
            this.timerThreads.Enabled = true;
        }


        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Tabs

        private void tspProjectOriented_Click(object sender, EventArgs e)
        {
            this.SetProjectOriented();
        }

        /// <summary>
        /// Resets the shared view state for the project tab: clears the assembly path, search path,
        /// the tags on the tree and both lists, and the tree nodes, then relabels drawing columns 1
        /// to 3.
        /// </summary>
        private void SetProjectOriented()
        {
            this.HandleTabs(this.tabProject);
            this.trvAssembly.Dock = DockStyle.Fill;
            this.trvAssembly.BringToFront();
            this.SetActiveProject();
            this._assemblyFile = "";
            this._searchPath = "";
       
            this.trvAssembly.Tag = null;
            this.lvwFiles.Tag = null;
            this.lvwDrawings.Tag = null;
            this.trvAssembly.Nodes.Clear();
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                this.lvwDrawings.Columns[1].Text = "Blätter";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Ausrichtung";
            }
            else
            {
                this.lvwDrawings.Columns[1].Text = "Sheets";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Orientation";
            }
            // Column index 5 exists only after the vault view has added it, so six columns means
            // it must be removed here.
            if (this.lvwDrawings.Columns.Count == 6)
            {
                this.lvwDrawings.Columns.RemoveAt(5);
            }
        }

        /// <summary>
        /// Marks the selected project row with image 0 and all other rows with image 1, keeps that
        /// row in lvwProjects.Tag, and sets it as the apprentice's project file. A failure there is
        /// only logged. With no row selected, SelectedItems[0] throws and the outer catch logs it.
        /// </summary>
        private void SetActiveProject()
        {
            try
            {
                foreach (ListViewItem item in this.lvwProjects.Items)
                    item.ImageIndex = 1;
                this.lvwProjects.SelectedItems[0].ImageIndex = 0;
                this.lvwProjects.Tag = this.lvwProjects.SelectedItems[0];
                try
                {
                    TORDARIX_Utility.Log("set FileLocationsfile: " + this.lvwProjects.SelectedItems[0].SubItems[1].Text);
                    this._apprentice.FileLocations.FileLocationsFile = this.lvwProjects.SelectedItems[0].SubItems[1].Text;
                }
                catch (Exception ex2)
                {
                    TORDARIX_Utility.Log("Failed to set FileLocationsfile: " + ex2.ToString());
                }
                var projectDir = Path.GetDirectoryName(this._apprentice.DesignProjectManager.ActiveDesignProject.FullFileName);
                // A WorkspacePath starting with "." is treated as relative and appended to the
                // project file's folder, then normalized with GetFullPath; any other value is used
                // as it stands.
                if (this._apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath.StartsWith("."))
                {
                    projectDir = Path.GetFullPath(projectDir +
                        this._apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath);
                }
                else
                {
                    projectDir = this._apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath;
                }
                this.ctlProjectExplorer.SetSelelectedPath(projectDir);
            }
            catch (Exception e)
            {
                Log.Write(e.ToString());
            }
        }

        /// <summary>
        /// Reads the whole file as text and splits it on the marker text: Split() with no arguments
        /// on a marker without whitespace yields a one-element separator array. s[1] is the text
        /// after the first marker, and cutting at the next "&lt;" leaves the path. For example
        /// "...\"Workspace\"&gt;&lt;PathName&gt;.\Work&lt;/PathName&gt;..." gives ".\Work". Any
        /// failure, including a missing marker, returns "Workspace".
        /// </summary>
        private string GetWorkspacePathName(string basePath)
        {
            try
            {
                var resolvedPath = "";
                string[] s = null;
                resolvedPath = File.ReadAllText(basePath);
                s = resolvedPath.Split("\"Workspace\"><PathName>".Split(),
                    StringSplitOptions.RemoveEmptyEntries);
                resolvedPath = s[1];
                s = resolvedPath.Split("<".Split(), StringSplitOptions.RemoveEmptyEntries);
                resolvedPath = s[0];
                return resolvedPath;
            }
            catch (Exception)
            {
                return "Workspace";
            }
        }

        private void loadProjectLocationState()
        {
        }

        /// <summary>
        /// Applies saved check and expand states by matching each node's text against NodeKey. The
        /// first matching state wins, nodes without a state are left as they are, and children are
        /// visited whether or not their parent matched. Nodes that share a text get the same state.
        /// </summary>
        private void recurseTreeViewBrowser(TreeNodeCollection treeNodeCollection, ProjectLocationStates states)
        {
            ProjectLocationState state = null;
            foreach (TreeNode tn in treeNodeCollection) //Child Nodes
            {
                state = states.cLocationStates.FirstOrDefault(item => item.NodeKey == tn.Text);
                if (state != null)
                {
                    tn.Checked = state.bChecked;
                    if (state.bExpanded)
                    {
                        tn.Expand();
                    }
                    else
                    {
                        tn.Collapse();
                    }
                }
                if (tn.Nodes.Count > 0)
                {
                    this.recurseTreeViewBrowser(tn.Nodes, states);
                }
            }
        }

        /// <summary>
        /// Copies the node's check state to its direct children. Setting Checked on a child raises
        /// AfterCheck again, so for the tree this handler serves the state spreads to all
        /// descendants.
        /// </summary>
        private void trvProjectOriented_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Nodes.Count > 0)
            {
                foreach (TreeNode child in e.Node.Nodes)
                {
                    child.Checked = e.Node.Checked;
                }
            }
        }

        /// <summary>
        /// Nests each sibling whose Tag text contains another sibling's different Tag text under
        /// that sibling. For example, with siblings tagged "A" and "A\B", the "A\B" node is moved
        /// under "A". After a move both indices step back by one so the shrunken collection is not
        /// skipped past. next and grp return the last moved node and its new parent. Siblings with
        /// equal tags stay side by side. Every Tag must be non-null, because ToString is called on
        /// each one.
        /// </summary>
        private static void recursiveSort(TreeNode parent, ref TreeNode next, ref TreeNode grp)
        {
            var bBreak = false;

            for (var a = 0; a < parent.Nodes.Count; a++)
            {
                for (var b = 0; b < parent.Nodes.Count; b++)
                {
                    if (parent.Nodes[a].Tag.ToString() != parent.Nodes[b].Tag.ToString() && parent.Nodes[a].Tag.ToString().Contains(parent.Nodes[b].Tag.ToString()))
                    {
                        next = parent.Nodes[a];
                        grp = parent.Nodes[b];
                        parent.Nodes.Remove(next);
                        grp.Nodes.Add(next);
                        if (a > 0) a--;
                        if (b > 0) b--;
                        bBreak = true;
                    }
                    else if (parent.Nodes[a].Tag.ToString() != parent.Nodes[b].Tag.ToString() && parent.Nodes[b].Tag.ToString().Contains(parent.Nodes[a].Tag.ToString()))
                    {
                        next = parent.Nodes[b];
                        grp = parent.Nodes[a];
                        parent.Nodes.Remove(next);
                        grp.Nodes.Add(next);
                        if (a > 0) a--;
                        if (b > 0) b--;
                        bBreak = true;
                    }
                }
            }

            // A move at this level may leave further nesting possible one level down, so every
            // remaining child is sorted the same way.
            if (bBreak)
            {
                foreach (TreeNode child in parent.Nodes)
                {
                    recursiveSort(child, ref next, ref grp);
                }
            }
        }
        private void trvProjectOriented_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                var resolvedPath = this.ResolvePath(e.Node.Tag.ToString());
            }
        }

        private string ResolvePath(string p)
        {
            // A path that is an existing directory comes back unchanged.
            if (Directory.Exists(p)) return p;

            Dictionary<string, string> AllNodes = null;
            foreach (var ploc in AllNodes)
            {
                if (p.StartsWith(ploc.Key))
                {
                    p = p.Replace(ploc.Key, this.ResolvePath(ploc.Value));
                    return p;
                }
            }
            return "";
        }

        /// <summary>
        /// Flattens the tree into a map from node text to Tag text, parent before children. Nodes
        /// without a Tag are skipped. Dictionary.Add throws if the same text appears twice anywhere
        /// in the tree.
        /// </summary>
        private Dictionary<string, string> GetAllNodes(TreeNodeCollection treeNodeCollection)
        {
            var Tree = new Dictionary<string, string>();
           
            foreach (TreeNode tn in treeNodeCollection) //Child Nodes
            {
                if (tn.Tag != null)
                {
                    Tree.Add(tn.Text, tn.Tag.ToString());
                }

                if (tn.Nodes.Count > 0)
                {
                    Dictionary<string, string> dict = this.GetAllNodes(tn.Nodes);
                    foreach (KeyValuePair<string, string> kvp in dict)
                    {
                        Tree.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            return Tree;
        }
        
        private void tspFolderOriented_Click(object sender, EventArgs e)
        {
            this.SetFolderOriented();
        }

        /// <summary>
        /// Switches to the folder view. Unlike the project and vault views, it keeps the assembly
        /// and search paths. It clears the drawing list, relabels columns 1 to 3, hides the abort
        /// and refresh buttons, shows the left panel and removes the vault-only sixth column.
        /// </summary>
        private void SetFolderOriented()
        {
            this.HandleTabs(this.tabFolder);
           
            this.lvwDrawings.Items.Clear();
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                this.lvwDrawings.Columns[1].Text = "Blätter";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Ausrichtung";
            }
            else
            {
                this.lvwDrawings.Columns[1].Text = "Sheets";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Orientation";
            }
            this.trvAssembly.SendToBack();

            this.cmdAbortSearch.Visible = this.cmdRefresh.Visible = false;
            this.splitFilesTab.Panel1Collapsed = false;

            if (this.lvwDrawings.Columns.Count == 6)
            {
                this.lvwDrawings.Columns.RemoveAt(5);
            }
        }

        private void tspVault_Click(object sender, EventArgs e)
        {
            this.SetVaultOriented();
        }

        /// <summary>
        /// Resets the same shared state as the project view, plus the vault file ID, and relabels
        /// columns 1 to 3 for version, check-in user and date.
        /// </summary>
        private void SetVaultOriented()
        {
            this.HandleTabs(this.tabVault);
            this.splitFilesTab.Panel1Collapsed = false;
            this.trvAssembly.Dock = DockStyle.Fill;
            this.trvAssembly.BringToFront();
            this._assemblyFile = "";
            this._vaultAssemblyFileID = -1;
            this._searchPath = "";
            
            this.trvAssembly.Tag = null;
            this.lvwFiles.Tag = null;
            this.lvwDrawings.Tag = null;
            this.trvAssembly.Nodes.Clear();

            this.lvwDrawings.Items.Clear();

            if (TORDARIX_Utility.Language == "Deutsch")
            {
                this.lvwDrawings.Columns[1].Text = "Version";
                this.lvwDrawings.Columns[2].Text = "Eingecheckt von";
                this.lvwDrawings.Columns[3].Text = "Datum";
            }
            else
            {
                this.lvwDrawings.Columns[1].Text = "Version";
                this.lvwDrawings.Columns[2].Text = "Checked in by";
                this.lvwDrawings.Columns[3].Text = "Date";
            }
            // The "checked out" column is added only when exactly five columns exist, so switching
            // to this view again does not add it twice; the project and folder views remove it.
            if (this.lvwDrawings.Columns.Count == 5)
            {
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    this.lvwDrawings.Columns.Add("Ausgecheckt");
                }
                else
                {
                    this.lvwDrawings.Columns.Add("Checked out");
                }
                this.lvwDrawings.Columns[5].TextAlign = HorizontalAlignment.Center;
            }
            // Reselects the first row in lvwFiles whose text equals the last vault assembly saved
            // in settings.
            foreach (ListViewItem item in this.lvwFiles.Items)
            {
                if (item.Text == this.AppSettings.LastSelectedVaultAssembly)
                {
                    item.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Switches to the file-list tab, collapses the left panel, clears the drawing list and
        /// relabels columns 1 to 3 for sheets.
        /// </summary>
        private void SetFileList()
        {
            this.HandleTabs(this.tabList);
            
            this.splitFilesTab.Panel1Collapsed = true;
            this.lvwDrawings.Items.Clear();
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                this.lvwDrawings.Columns[1].Text = "Blätter";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Ausrichtung";
            }
            else
            {
                this.lvwDrawings.Columns[1].Text = "Sheets";
                this.lvwDrawings.Columns[2].Text = "Format";
                this.lvwDrawings.Columns[3].Text = "Orientation";
            }
        }
        #endregion
        #region File List DnD

        /// <summary>
        /// Accepts only existing files ending in .idw or .dwg, ignoring case, and adds them only
        /// while the folder tab is active. Each row gets three empty sub-items and icon 6 for .idw
        /// or 8 for .dwg. Details are read only when ReadExtraInfo is set. A path already listed,
        /// compared by exact text, is not added again. Errors stop the loop silently, and EndUpdate
        /// always runs.
        /// </summary>
        private void lvwDrawings_DragDrop(object sender, DragEventArgs e)
        {
            var data = new ArrayList();
            object[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as object[];

            if (droppedFiles != null)
            {
                foreach (var o in droppedFiles)
                {
                    if (File.Exists(o.ToString()))
                    {
                        if ((o.ToString().ToUpper().EndsWith(".IDW") || o.ToString().ToUpper().EndsWith(".DWG")))
                        {
                            data.Add(o.ToString());
                        }
                    }
                }
            }

            if (data.Count > 0)
            {
                if (this.SelectedTab == this.tabFolder)
                {
                    this.lvwDrawings.BeginUpdate();
                    try
                    {
                        foreach (var file in data)
                        {
                            var item = new ListViewItem();
                            item.Text = file.ToString();
                            item.SubItems.Add("");
                            item.SubItems.Add("");
                            item.SubItems.Add("");
                            if (item.Text.ToLower().EndsWith(".idw")) item.ImageIndex = 6;
                            else if (item.Text.ToLower().EndsWith(".dwg")) item.ImageIndex = 8;

                            item.Tag = null;
                            if (ReadExtraInfo)
                            {
                                this.GetFileAndReference(file.ToString(), item, null);
                            }
                            var bAlreadyPresent = false;
                            foreach (ListViewItem lvwitem in this.lvwDrawings.Items)
                            {
                                if (lvwitem.Text.Equals(item.Text)) bAlreadyPresent = true;
                            }

                            if (!bAlreadyPresent)
                            {
                                this.AddItemsToListView(item, this.lvwDrawings);
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        this.lvwDrawings.EndUpdate();
                    }
                }
 
            }
        }

        /// <summary>
        /// Offers Move only when every dropped entry is an existing .idw or .dwg file. A folder, a
        /// missing path or any other type turns the effect to None. Data without a file-drop list
        /// leaves the flag true, and DragDrop then finds nothing to add.
        /// </summary>
        private void lvwDrawings_DragEnter(object sender, DragEventArgs e)
        {
            var checker = true;
            object[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as object[];
            if (droppedFiles != null)
            {
                foreach (var o in droppedFiles)
                {
                    if (File.Exists(o.ToString()))
                    {
                        if (!o.ToString().ToUpper().EndsWith(".IDW") && !o.ToString().ToUpper().EndsWith(".DWG"))
                        {
                            checker = false;
                        }
                    }
                    else
                        checker = false;
                }
            }

            if (checker)
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }
        #endregion
    }
}
