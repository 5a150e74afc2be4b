/*
 * Main-window logic for a tool that builds a list of drawings from an assembly tree and manages
 * which assembly components are checked. RefreshButtonClick rebuilds the drawing list on a worker
 * thread and keeps the UI pumping messages until that thread ends, then starts image-property
 * loading and applies a one-time preselection. Components used as references are unchecked either
 * from FileAndReference tags or from Vault BOM data gathered recursively. The bulk-check routines
 * detach trvAssembly.AfterCheck, change the tree, reattach the handler and call it once with null
 * arguments, so the handler runs once per batch instead of once per node. LoadForm reads the
 * status exchange folder from an INI file and sets language-dependent texts, and the many one-line
 * helpers each set a single property on a control passed in.
 */
using Autodesk.Connectivity.WebServices;
using FX64_ToolLib;
using PeldaRixDll;
using Inventor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BOM = Autodesk.Connectivity.WebServices.BOM;
using File = Autodesk.Connectivity.WebServices.File;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Process = System.Diagnostics.Process;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace PeldaRix
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Win32 call that brings the window with the given handle to the foreground; the handle is
        /// declared as an int here.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(int hWnd);

        private PropInst[] propInstDLL;
        /// <summary>
        /// Created anew on each RefreshButtonClick to run RefreshDrawingList2; the UI thread waits
        /// for it by pumping messages rather than by blocking.
        /// </summary>
        private Thread tRefreshDrawingList;
        private Thread tGetAssemblyComponents;
        private List<File> oAsmFileDLLs;

        /// <summary>
        /// Splash-screen status texts, filled in LoadForm in German or English depending on
        /// TORDARIX_Utility.Language; LoadForm itself only passes _statusLoadDialogText to
        /// UpdateSplashscreen.
        /// </summary>
        private string _statusInitializeText;
        private string _statusLoadDialogText;
        private string _statusInitComponentsText;
        private string _statusInitLanguageText;
        private string _statusStartListenerText;
        private string _statusCheckLicenceText;
        private string _statusLoadSettingsText;

        private string _tspLabel1;
        private string _tspLabel11;
        private string _tspLabel12;
        private string _tspLabel13;
        private string _tspLabel21;
        private string _tspLabel22;
        private string _tspLabel23;
        private string _tspLabel24;
        private string _tspLabel25;
        private string _tspLabel31;
        private string _tspLabel32;
        private string _tspLabel34;
        private string _tspLabel35;

        private string _yesString = "";
        private string _noString = "";

        private string _lockedString;
        private string _checkedOutString;

        private ApprenticeServerDrawingDocument _drawing;
        private ApprenticeServerDocument _apprenticeDocument;
        private Thread tBuildTree;
        private Thread tGetDrawingFiles;
        private Thread tCompareReferences;
        private Thread tLoadSettings;

        /// <summary>
        /// Creates the Settings object on the first read and returns that same instance on later
        /// reads.
        /// </summary>
        internal Properties.Settings AppSettings
        {
            get
            {
                if (_appSettings == null)
                {
                    _appSettings = new Properties.Settings();
                }
                return _appSettings;
            }
        }
        private ListViewItem _serverListViewItem;

        private Localization _myLanguage;
        private static System.Timers.Timer tm;
        private GetDrawingsFinished _getDrawingsFinishedCallback;
        Assembly _assembly;
        /// <summary>
        /// Created on first access and reused; GetFilesReferenceStatus reaches the Vault web
        /// services through its con member.
        /// </summary>
        internal PeldaRixDll.FX64_Vault Vault
        {
            get
            {
                if (_vault == null)
                {
                    _vault = new PeldaRixDll.FX64_Vault();
                }
                return _vault;
            }
        }

        private ToolStripMenuItem dateiToolStripMenuItem;
        private ToolStripMenuItem hilfeToolStripMenuItem;
        private ImageList imgList;
        private ImageList imageListPrinters;
        private ImageList imageListDeviceLarge;
        private ImageList imageListStatus;
        private ImageList imageListPrinterConfiguration;
        private System.Windows.Forms.Timer timerStatus;
        private FolderBrowserDialog folderBrowser;
        private ImageList imgListInventorComponents_;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel tspLabel1;
        private ToolStripProgressBar tspProgressBar1;
        private ToolStripStatusLabel tspLabel2;
        private ToolStripStatusLabel tspLabel3;
        private System.Windows.Forms.Timer timerThreads;
        private PictureBox pictureBox1;
        private PictureBox pictureBox4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private ContextMenuStrip cmsDrawings;
        private ToolStripMenuItem selektionToolStripMenuItem;
        private ToolStripMenuItem alleSelektierenToolStripMenuItem;
        private ToolStripMenuItem alleDeselektierenToolStripMenuItem;
        private ToolStripMenuItem selektionUmkehrenToolStripMenuItem;
        private ToolStripMenuItem floatingTooltipToolStripMenuItem;
        private ContextMenuStrip cmsTreeView;
        private ToolStripMenuItem selektionToolStripMenuItem1;
        private ToolStripMenuItem alleSelektierenToolStripMenuItem1;
        private ToolStripMenuItem alleDeselektierenToolStripMenuItem1;
        private ToolStripMenuItem selektionUmkehrenToolStripMenuItem1;
        private ContextMenuStrip ctxOpenJobFolder;
        private ToolStripMenuItem openJobFolderToolStripMenuItem;
        private ToolStripMenuItem showJobReportToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem deleteSelectedItemToolStripMenuItem;
        private ToolStripMenuItem deleteAllItemsToolStripMenuItem;
        private ImageList imlButtons;
        private Button cmdBack;
        private Button cmdCancelTab0;
        private Button cmdNext;
        private ImageList imlProjects;
        private ListView lvwProjects;
        private ColumnHeader colProjectName;
        private ColumnHeader colProjectPath;
        private ImageList imageListBrowser;
        private ImageList imageListInventorFiles;
        private ImageList imgListInventorComponents;
        private System.Windows.Forms.Timer timerJobStarting;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.Timer timerAttention;
        private FileSystemWatcher fswStatusMessageWatcher;
        private ToolStripStatusLabel lblDemo;
        private ImageList imageListToolStripIcons;
        private ImageList imgMainIcons;
        private ImageList imageListBrowser_Large;
        private ImageList imlDrawings;
        private TabPage tabPageFiles;
        private CheckBox chkRecurse_Folder;
        private Button cmdRefreshVault;
        private Button cmdRefresh;
        private Button cmdAbortSearch;
        private System.Windows.Forms.Label labPartFullName;
        private System.Windows.Forms.Label labDrawingFullName;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private SplitContainer splitFilesTab;
        private TabControl tabContainer;
        private TabPage tabProject;
        private TabControl tabctlProject;
        private TabPage tabProjectSource;
        private TabPage tabVault;
        private TabPage tabFolder;
        private TabPage tabList;
        private TabControl tabctlFilelist;
        private TabPage tabFilelistSource;
        private TabPage tabProjectFiles;
        private TabControl tabctlFolder;
        private TabPage tabFolder_Source;
        private TreeView trvAssembly;
        private FX64_ListView lvwDrawings;
        private ColumnHeader Datei;
        private ColumnHeader Blätter;
        private ColumnHeader Format;
        private ColumnHeader Orientation;
        private ImageList imlToolStripIcons;
        private TabControl tabctlVault;
        private TabPage tabVaultSource;
        private Panel panelVault;
        private SplitContainer splitVaultSource;
        private TreeView trvFolders;
        private FX64_ListView lvwFiles;
        private ColumnHeader clmFileName;
        private ColumnHeader clmVersion;
        private ColumnHeader clmCreatedBy;
        private ColumnHeader clmCheckInDate;
        private ColumnHeader clmLockedOrCheckedOut;
        private TabPage tabPageJob;
        private GroupBox grpServerSettings;
        private ListView lvwJobList;
        private ColumnHeader columnHeaderJobName;
        private ColumnHeader columnHeaderJobStatus;
        private ColumnHeader columnHeaderExecuteImmediately;
        private ColumnHeader columnHeaderExecutingTime;
        private ColumnHeader columnHeaderProgress;
        private GroupBox grpFinishedJobs;
        private ListView lvwFinishedJobs;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ListView lvwServer;
        private ColumnHeader clmServerName;
        private ColumnHeader clmStatus;
        private System.Windows.Forms.ProgressBar progressJobStarting;
        private Button cmdJobViewer;
        private MenuStrip mnuPlotmenu;
        private ToolStripMenuItem tspConfiguration;
        private ToolStripMenuItem tspHelp;
        private ToolStripMenuItem tspSupport;
        private ToolStripMenuItem tspDocs;
        private ToolStripMenuItem tspContact;
        private Panel pnlConfig;
        private CheckBox chkPrinter;
        private CheckBox chkTIFF;
        private CheckBox chkPDF;
        private CheckBox chkCAD;
        private CheckBox chkDXF;
        private CheckBox chkDWG;
        private CheckBox chkJPEG;
        private GroupBox grpOutput;
        private GroupBox grpNetworkServers;
        private ContextMenuStrip ctxOutputMenu;
        private ToolStripMenuItem configureDeviceToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private LinkLabel lblLink;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem cmdOpenFileLocation;
        private ToolStripMenuItem cmdFileLocationsToList;
        private ToolStripMenuItem cmdSelectedFileLocationsToList;
        private CheckBox chkDWF;
        private ContextMenuStrip ctxFilter;
        private ToolStripMenuItem searchToolStripMenuItem;
        private ToolStripTextBox txtFilter;
        private ContextMenuStrip ctxSearchVault;
        private ToolStripMenuItem searchVaultToolStripMenuItem;
        private TORDARIX_Explorer.TORDARIX_Explorercontrol ctlFilelistExplore;
        private TORDARIX_Explorer.TORDARIX_Explorercontrol ctlProjectExplorer;
        private TORDARIX_Explorer.TORDARIX_Explorercontrol ctlFolderExplorer;
        private ComboBox cmbVault;
        private System.Windows.Forms.Label labVault;
        private ComboBox cmbServer;
        private System.Windows.Forms.Label labServer;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label labPassword;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label labUser;
        private CheckBox chkWinAuth;
        private CheckBox chkAutoLogin;
        private Button cmdLogIn;
        private SplitContainer splProjectSource;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem tspReferenzenDeselektieren;
        private CheckBox chkUnsortiert;

        /// <summary>
        /// Clears the drawing list, sizes the progress bar to the number of tree nodes, builds the
        /// list on a worker thread, then starts image-property loading and applies any pending
        /// preselection.
        /// </summary>
        private void RefreshButtonClick()
        {
            // Repaints the form before the long work so the window is drawn while the list is
            // rebuilt.
            this.Refresh();

            lvwDrawings.Items.Clear();
            lvwDrawings.Groups.Clear();

            // Reset to zero before CountNodes walks trvAssembly; the resulting count becomes the
            // progress bar maximum, so the bar fills as nodes are processed.
            trvAssemlbyNodesCount = 0;
            CountNodes(trvAssembly.Nodes);


            tspProgressBar1.Maximum = trvAssemlbyNodesCount;
            tspProgressBar1.Value = 0;

            tRefreshDrawingList = new Thread(RefreshDrawingList2);
            tRefreshDrawingList.Name = "RefreshDrawingList";
            // The loop that follows calls DoEvents until this thread ends, so the form keeps
            // responding but this method does not return before the drawing list is built.
            tRefreshDrawingList.Start();

            while (tRefreshDrawingList.IsAlive) System.Windows.Forms.Application.DoEvents();

            // Started without waiting; the preselection below runs while image properties may
            // still be loading.
            tGetImageProperties = new Thread(GetImagePropertiesDLL);
            tGetImageProperties.Name = "GetImageProperties";
            tGetImageProperties.Start();

            // PreselectFiles is used once and then cleared. A drawing is checked when any entry
            // contains, ignoring case, the name built from column 0 followed by ".dwg". Because
            // this is a substring test, an entry may be a full path. For example,
            // "C:\\out\\A100.dwg" contains "A100.dwg".
            if (PreselectFiles != null)
            {
                foreach (ListViewItem drawing in lvwDrawings.Items)
                    if (PreselectFiles.Any(s => s.IndexOf(FileNamingFX.GetFileNameWithOutExtension(drawing.SubItems[0].Text) + ".dwg", StringComparison.InvariantCultureIgnoreCase) >= 0))
                        drawing.Checked = true;
                PreselectFiles = null;
            }

        }
        /// <summary>
        /// Returns a new List holding references to the same ListViewItem objects, so the list can
        /// be iterated even if the ListView's collection changes, while edits to an item still show
        /// in the ListView.
        /// </summary>
        List<ListViewItem> GetListViewItems(ListView oList)
        {
            List<ListViewItem> oItemList = new List<ListViewItem>();
            foreach (ListViewItem oItem in oList.Items)
            {
                oItemList.Add(oItem);
            }
            return oItemList;
        }
        /// <summary>
        /// Linear scan comparing each item's Text with ==, which is ordinal and case-sensitive; an
        /// empty ListView gives false.
        /// </summary>
        bool ListViewItemExists(string sItemText, ListView oListView)
        {
            foreach (ListViewItem lvwItem in oListView.Items)
            {
                if (lvwItem.Text == sItemText)
                {
                    return true;
                }
            }
            return false;
        }
        void SwitchButton(Button argButton, bool argVisible)
        {
            argButton.Visible = argVisible;
        }
        /// <summary>
        /// BeginUpdate stops repainting until EndUpdate is called, so each call with true needs a
        /// later call with false or the tree stays frozen.
        /// </summary>
        void TreeViewUpdate(TreeView oTreeView, bool bStart)
        {
            if (bStart)
                oTreeView.BeginUpdate();
            else
                oTreeView.EndUpdate();
        }
        void ListViewUpdate(ListView oListView, bool bStart)
        {
            if (bStart)
                oListView.BeginUpdate();
            else
                oListView.EndUpdate();
        }
        /// <summary>
        /// Moves the node to the next image and mirrors it into SelectedImageIndex, so the icon
        /// does not change when the node is selected; for example, index 4 becomes 5 for both.
        /// </summary>
        void ChangeNodeImageIndex(TreeNode oNode)
        {
            oNode.ImageIndex++;
            oNode.SelectedImageIndex = oNode.ImageIndex;
        }

        /// <summary>
        /// The index counts only top-level nodes of trvAssembly, not nested ones.
        /// </summary>
        TreeNode GetTreeViewNode(int oNodeIndex)
        {
            return this.trvAssembly.Nodes[oNodeIndex];
        }
        /// <summary>
        /// Direct cast: a null Tag returns null, while a Tag of another type throws
        /// InvalidCastException.
        /// </summary>
        FileAndReference GetNodeTag(int oNodeIndex)
        {
            return (FileAndReference)this.trvAssembly.Nodes[oNodeIndex].Tag;
        }
        void SetNodeTag(int oNodeIndex, FileAndReference oTag)
        {
            this.trvAssembly.Nodes[oNodeIndex].Tag = oTag;
        }

        void SetServerListViewItem(ListViewItem argItem)
        {
            this.ServerListViewItem = argItem;
        }
        /// <summary>
        /// Each call opens its own non-modal popup with the given image, display time and message
        /// text; the popup also receives allTargetFolders and this form.
        /// </summary>
        void ShowPopupNotification(string sMessage, int iDuration, Bitmap sImage)
        {
            frmPopup oPopup = new frmPopup(allTargetFolders, this);
            oPopup.picStatus.Image = sImage;
            oPopup.ActiveShowTime = iDuration;
            oPopup.LinkString = sMessage;
            oPopup.Show();
        }
        /// <summary>
        /// Any exception is shown in full in a message box instead of propagating; for example,
        /// adding an item that already belongs to another ListView throws ArgumentException and
        /// ends up there.
        /// </summary>
        void AddItemsToListView(ListViewItem oItem, ListView oList)
        {
            try
            {
                oList.Items.Add(oItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        void SetStatusLabelText(ToolStripStatusLabel oLabel, string sText)
        {
            oLabel.Text = sText;
        }
        /// <summary>
        /// A value outside Minimum..Maximum throws ArgumentOutOfRangeException, which is swallowed
        /// so the bar keeps its old value; with Maximum 10, setting 11 is ignored.
        /// </summary>
        void SetProgressBarValue(ToolStripProgressBar oProgress, int iValue)
        {
            try
            {
                oProgress.Value = iValue;
            }
            catch { }
        }
        void ProgressBarVisible(ToolStripProgressBar argProgressBar, bool argVisible)
        {
            argProgressBar.Visible = argVisible;
        }
        /// <summary>
        /// _nodesCount counts only nodes added through this helper and AddNodeToTree.
        /// </summary>
        void AddNodeToParent(TreeNode oParentNode, TreeNode oChildNode)
        {
            oParentNode.Nodes.Add(oChildNode);
            _nodesCount++;
        }
        void AddNodeToTree(TreeView oTreeView, TreeNode oNode)
        {
            oTreeView.Nodes.Add(oNode);
            _nodesCount++;
        }

        void ExpandAllNodes(TreeView oTreeView)
        {
            oTreeView.ExpandAll();
        }


        /// <summary>
        /// Applies reference flags from FileAndReference tags to everything below the root; the
        /// root node's own check state is left as it is. trvAssembly must have at least one node,
        /// or Nodes[0] throws.
        /// </summary>
        private void UncheckReferenceComponents_Project()
        {
            // Detached so that setting Checked on each node does not run the handler node by node.
            trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

            UncheckReferenceComponents(trvAssembly.Nodes[0].Nodes);

            trvAssembly.AfterCheck += trvAssembly_AfterCheck;
            // The handler is run once for the whole batch with null sender and arguments, so it
            // must not depend on either.
            trvAssembly_AfterCheck(null, null);
        }

        /// <summary>
        /// A node whose FileAndReference tag marks a reference occurrence is unchecked together
        /// with its whole subtree, and its children are not visited further. Every other node,
        /// including one with a null or different Tag, is checked and its children are visited, so
        /// a reference deep in the tree still ends up unchecked.
        /// </summary>
        private void UncheckReferenceComponents(TreeNodeCollection treeNodeCollection)
        {
            foreach (TreeNode oNode in treeNodeCollection)
            {
                if (oNode.Tag != null && oNode.Tag is FileAndReference && ((FileAndReference)oNode.Tag).OccurrenceIsReference)
                {
                    oNode.Checked = false;
                    UnCheckAllNodes(oNode.Nodes);
                }
                else
                {
                    oNode.Checked = true;
                    UncheckReferenceComponents(oNode.Nodes);
                }
            }
        }

        /// <summary>
        /// Works only when the root node's Tag is a Vault File whose extension is .iam, compared
        /// case-insensitively; otherwise it returns before the handler is detached and leaves the
        /// tree unchanged.
        /// </summary>
        private void UncheckReferenceComponents_Vault()
        {
            File mainAssemblyFile = trvAssembly.Nodes[0].Tag as File;
            if (mainAssemblyFile == null) return;
            var mainAssemblyName = Path.GetExtension(mainAssemblyFile.Name);
            if (mainAssemblyName.ToLower() != ".iam") return;

            trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

            // Keyed by Vault file id. The value stays true only while every occurrence seen so far
            // is a reference override, and the tree is changed only if at least one component was
            // recorded.
            Dictionary<long, bool> ReferencesByFileId = new Dictionary<long, bool>();
            GetFilesReferenceStatus(mainAssemblyFile, ReferencesByFileId);
            if (ReferencesByFileId.Count > 0)
            {
                UncheckReferenceComponents(trvAssembly.Nodes[0].Nodes, ReferencesByFileId);
            }
            trvAssembly.AfterCheck += trvAssembly_AfterCheck;
            trvAssembly_AfterCheck(null, null);
        }

        /// <summary>
        /// Reads the BOM of the latest version of asmFile, records each component's reference
        /// status in ReferencesByFileId, and recurses into every component that is itself an .iam.
        /// A subassembly used more than once is walked each time, and the results merge because an
        /// entry can only change from true to false.
        /// </summary>
        private void GetFilesReferenceStatus(File asmFile, Dictionary<long, bool> ReferencesByFileId)
        {
            // Resolves the latest version through MasterId, so the BOM read belongs to the newest
            // version, not the version held in the node.
            long id = Vault.con.WebServiceManager.DocumentService.GetLatestFileByMasterId(asmFile.MasterId).Id;
            BOM bom = Vault.con.WebServiceManager.DocumentService.GetBOMByFileId(id);
            if (bom != null)
            {
                File _subFile = null;
                foreach (BOMComp bomComp in bom.CompArray)
                {

                    // Attachment-only references are neither recorded nor recursed into.
                    if (bomComp.XRefTyp == XRefTypeEnum.kXRefTypeAttachmentOnly) continue;
                    foreach (BOMInst bomInst in bom.InstArray)
                    {
                        if (bomInst.Id == bomComp.Id)
                        {
                            // Example of merging: if component X is first seen as a reference
                            // override (true) and later as a normal occurrence, its entry becomes
                            // false and the node stays checked. In the reverse order, the entry is
                            // false first, and the later true does not change it.
                            bool component_takenAsReference = bomInst.BOMStructOverde == BOMStructureOverrideEnum.kXRefComponentOverrideType;
                            if (ReferencesByFileId.ContainsKey(bomComp.XRefId))
                            {
                                if (!component_takenAsReference)
                                {
                                    ReferencesByFileId[bomComp.XRefId] = false;
                                }
                            }
                            else
                            {
                                ReferencesByFileId.Add(bomComp.XRefId, component_takenAsReference);
                            }
                            // Only the first instance whose Id matches the component is
                            // considered; a component with no matching instance is not recorded
                            // but is still recursed into below.
                            break;
                        }
                    }
                    try
                    {
                        // Any failure while fetching or recursing is swallowed per component, so
                        // one unreadable file does not stop the walk over the others.
                        _subFile = Vault.con.WebServiceManager.DocumentService.GetFileById(bomComp.XRefId);
                        if (_subFile != null)
                        {
                            if (Path.GetExtension(_subFile.Name).ToLower() == ".iam")
                            {
                                GetFilesReferenceStatus(_subFile, ReferencesByFileId);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Looks up each node's File.Id among the recorded XRefIds, so a node is affected only when
        /// its File has the same Id as a BOM component. A node recorded as true is unchecked with
        /// its whole subtree and skipped. Every other node is checked and its children are visited.
        /// </summary>
        private void UncheckReferenceComponents(TreeNodeCollection treeNodeCollection, Dictionary<long, bool> ReferencesByFileId)
        {
            foreach (TreeNode oNode in treeNodeCollection)
            {
                if (oNode.Tag != null && oNode.Tag is File)
                {
                    File _file = oNode.Tag as File;
                    if (_file != null)
                    {
                        if (ReferencesByFileId.ContainsKey(_file.Id))
                        {
                            oNode.Checked = !ReferencesByFileId[_file.Id];
                            if (!oNode.Checked)
                            {
                                UnCheckAllNodes(oNode.Nodes);
                                continue;
                            }
                        }
                    }
                }
                oNode.Checked = true;
                UncheckReferenceComponents(oNode.Nodes, ReferencesByFileId);
            }
        }
        /// <summary>
        /// Same as TreeViewUpdate, but any exception from BeginUpdate or EndUpdate is swallowed.
        /// </summary>
        void SwitchTreeViewUpdate(TreeView oTreeView, bool oBegin)
        {
            try
            {
                if (oBegin)
                {
                    oTreeView.BeginUpdate();
                }
                else
                {
                    oTreeView.EndUpdate();
                }
            }
            catch { }
        }
        /// <summary>
        /// Does nothing on an empty tree. The root is checked while the handler is still attached,
        /// so the handler runs for that change. The select-all click then runs with the handler
        /// detached, followed by a single handler call. Detaching and reattaching always target
        /// trvAssembly, whatever tree is passed in.
        /// </summary>
        void CheckAllNodes2(TreeView oTreeView)
        {
            if (oTreeView.Nodes.Count > 0)
            {
                oTreeView.Nodes[0].Checked = true;
                trvAssembly.AfterCheck -= trvAssembly_AfterCheck;

                oTreeView.SelectedNode = oTreeView.Nodes[0];
                this.alleSelektierenToolStripMenuItem1_Click(null, null);
                trvAssembly.AfterCheck += trvAssembly_AfterCheck;
                trvAssembly_AfterCheck(null, null);
            }
        }
        void NodeEnsureVisible(TreeNode oNode)
        {
            oNode.EnsureVisible();
        }
        void SetProgressBarStyle(ToolStripProgressBar oProgressBar, ProgressBarStyle oStyle)
        {
            oProgressBar.Style = oStyle;
        }
        void SetProgressBarMaximum(ToolStripProgressBar argProgressBar, int argMaximum)
        {
            argProgressBar.Maximum = argMaximum;
        }
        void SetLabelTextAligment(ToolStripLabel oLabel, bool bRight)
        {
            if (bRight)
            {
                oLabel.TextAlign = ContentAlignment.MiddleRight;
            }
            else
            {
                oLabel.TextAlign = ContentAlignment.MiddleLeft;
            }
        }
        void SetImageIndex(Button argButton, int argImageIndex)
        {
            argButton.ImageIndex = argImageIndex;
        }

        /// <summary>
        /// Reads the exchange folder from the StatusFolder/RemoteServerExchangeDirectory key of
        /// Config\FX64.ini next to the executable, with an empty default. Only if its Status
        /// subfolder exists are the watcher path and message file set up and the progress bar
        /// hidden; otherwise these stay as they were.
        /// </summary>
        void LoadForm()
        {
            _serverExchangeFolder = TORDARIX_Utility.getConfigKey("StatusFolder", "RemoteServerExchangeDirectory", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Config\\FX64.ini"), "");
            string pathStatusFolder = "";
            // With the empty default, Path.Combine("", "Status") yields just "Status", which is
            // resolved against the current working directory.
            pathStatusFolder = Path.Combine(_serverExchangeFolder, "Status");

            TORDARIX_Utility.Log("_serverExchangeFolder: " + _serverExchangeFolder);

            if (Directory.Exists(pathStatusFolder))
            {
                fswStatusMessageWatcher.Path = (Path.Combine(_serverExchangeFolder, "Status"));
                readMessageFile(System.IO.Path.Combine(_serverExchangeFolder, "Status\\MessageFile.txt"));
                tspProgressBar1.Visible = false;

                TORDARIX_Utility.Log("fswStatusMessageWatcher.Path: " + fswStatusMessageWatcher.Path);
                TORDARIX_Utility.Log("readMessageFile: " + Path.Combine(_serverExchangeFolder, "Status\\MessageFile.txt"));
            }
            // The login button starts with the first status image.
            cmdLogIn.Image = imageListStatus.Images[0];
            // Only the exact string "Deutsch" selects German; any other value takes the English
            // texts. The search menu text is set only in the German branch, so in English it keeps
            // its existing text.
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                _statusInitializeText = "Texte initialisieren";
                _statusLoadDialogText = "Dialog laden";
                _statusInitComponentsText = "Komponenten initialisieren";
                _statusInitLanguageText = "Sprachdaten initialisieren";
                _statusStartListenerText = "Event Handler initialisieren";
                _statusCheckLicenceText = "Lizenz prüfen";
                _statusLoadSettingsText = "Einstellungen laden";
                searchVaultToolStripMenuItem.Text = "Dateinamen Suchen";
                chkUnsortiert.Text = "Dateiliste nicht sortieren";
            }
            else
            {
                _statusInitializeText = "initialize texts";
                _statusLoadDialogText = "load forms";
                _statusInitComponentsText = "initialize components";
                _statusInitLanguageText = "initialize languages";
                _statusStartListenerText = "initialize event handling";
                _statusCheckLicenceText = "check licence";
                _statusLoadSettingsText = "load settings";
                chkUnsortiert.Text = "Read without sorting";
            }

            // Masks the typed password with asterisks.
            txtPassword.PasswordChar = '*';
            ctlProjectExplorer.lvwFiles.Columns[0].Width = 400;
            UpdateSplashscreen(_statusLoadDialogText);
        }


        void FillConverterListView()
        {
        }


        /// <summary>
        /// Close raises the form's closing events, and a FormClosing handler can cancel it.
        /// </summary>
        void EndProgram()
        {
            Close();
        }

        /// <summary>
        /// Counterpart of ProgressBarVisible for a Windows Forms ProgressBar instead of a
        /// ToolStripProgressBar.
        /// </summary>
        void ProgressBarVisible2(System.Windows.Forms.ProgressBar argProgress, bool argVisible)
        {
            argProgress.Visible = argVisible;
        }
    }
}
