/*
 * Works with Inventor documents opened through the Apprentice server: it checks a chosen file
 * against the project's file locations, keeps the server list and its pending jobs up to date, and
 * builds a tree of an assembly's referenced files. BuildTree opens the assembly, adds a root node
 * and passes the reversed reference list to GetComponents. GetComponents recurses through each
 * file's references and adds every node to trvAssembly with Invoke, so the work can run on a
 * worker thread. Each node's tag records the file path and whether the top-level assembly's BOM
 * lists the file only as Reference, as decided by CheckOccurrenceReferenceStatus and
 * RecurseChildRows. GetSubNodesPaths later walks the finished tree and collects distinct file
 * paths into sComponentsPaths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using System.Reflection;
using System.Linq;
using PeldaRixDll;

using Inventor;


namespace PeldaRix
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns true when the file opens and, on the project tab, its location either resolves
        /// in the project's file locations or the user chooses to continue. showError is false only
        /// when the user declines the warning, so the caller can tell that refusal apart from a
        /// failure to open. Any exception returns false with showError true.
        /// </summary>
        private bool validateInventorDocument(string filePath, out bool showError)
        {
            ApprenticeServerDocument appDoc = null;
            try
            {
                // Opening is itself the validity test: a file Apprentice cannot open throws and
                // lands in the catch.
                appDoc = _apprentice.Open(filePath);

                if (this.SelectedTab == this.tabProject)
                {
                    string prjPath;
                    LocationTypeEnum locationType;
                    // Only the location type is used; the resolved project path is discarded.
                    _apprentice.FileLocations.FindInLocations(filePath, out prjPath, out locationType);

                    // Only an unknown location triggers the warning; every other location type
                    // falls through to success.
                    switch (locationType)
                    {
                        case LocationTypeEnum.kUnknownLocation:
                            string ques = "";
                            // Any language value other than Deutsch gets the English prompt.
                            if (TORDARIX_Utility.Language == "Deutsch")
                            {
                                ques = "Der Dateipfad der gewählten Baugruppe konnte nicht mit dem aktuellen Projekt aufgelöst werden. Projekt und Baugruppe müssen zusammenpassen damit das Programm die referenzierten Zeichnungen zuverlässig finden kann!"
                                                    + System.Environment.NewLine + System.Environment.NewLine + "Trotzdem weitermachen?";
                            }
                            else
                            {
                                ques = "The program was unable to resolve the file location of the selected assembly within the project. The selected project and assembly must match, otherwise PeldaRix can not find all referenced drawings reliably!"
                                            + System.Environment.NewLine + System.Environment.NewLine + "Continue anyway?";
                            }

                            if (MessageBox.Show(this, ques, "PeldaRix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            {
                                showError = false;
                                return false;
                            }
                            break;
                    }
                }
                showError = true;
                return true;
            }
            catch
            {
                showError = true;
                return false;
            }
            finally
            {
                // Runs on every path, including the early return after No, so the document opened
                // for the check is always closed.
                if (appDoc != null) appDoc.Close();
            }
        }

        /// <summary>
        /// The setter merges the given item into lvwServer by its Text: a matching row gets the new
        /// status sub-item and Tag, otherwise the item itself is appended. If the updated server is
        /// the selected one, the job list is rebuilt from the Tag, which must be a List of
        /// ListViewItem. A Tag of another type throws, and that exception, like any other here, is
        /// silently swallowed.
        /// </summary>
        internal System.Windows.Forms.ListViewItem ServerListViewItem
        {
            get { return _serverListViewItem; }
            set
            {
                try
                {
                    _serverListViewItem = value;

                    bool exists = false;
                    foreach (System.Windows.Forms.ListViewItem itm in this.lvwServer.Items)
                    {
                        // There is no break, so every row with the same Text gets the new values.
                        if (itm.Text == _serverListViewItem.Text)
                        {
                            itm.SubItems[1].Text = _serverListViewItem.SubItems[1].Text;
                            itm.Tag = _serverListViewItem.Tag;
                            exists = true;
                        }
                    }

                    if (!exists)
                    {
                        this.lvwServer.Items.Add(_serverListViewItem);
                    }
                    else
                    {
                        // Only the selected server's jobs are on screen, so an update for any
                        // other server changes its stored row and nothing else.
                        if (lvwServer.SelectedItems.Count > 0 && lvwServer.SelectedItems[0].Text == _serverListViewItem.Text)
                        {
                            this.lvwJobList.Items.Clear();
                            if (_serverListViewItem.Tag != null)
                            {
                                foreach (System.Windows.Forms.ListViewItem itm in (List<System.Windows.Forms.ListViewItem>)_serverListViewItem.Tag)
                                {
                                    // Jobs whose status reads Success or Failed are left out; any
                                    // other status text, including an unknown one, is shown.
                                    if (itm.SubItems[1].Text != Job.EnumJobStatus.Success.ToString()
                                        && itm.SubItems[1].Text != Job.EnumJobStatus.Failed.ToString())
                                    {
                                        this.lvwJobList.Items.Add(itm);
                                    }
                                }
                                if (this.lvwJobList.Items.Count == 0)
                                {
                                    // When no open jobs are left, the progress bar is hidden;
                                    // BeginInvoke queues this rather than running it inside the
                                    // setter.
                                    this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => this.tspProgressBar1.Visible = false));
                                }
                            }
                        }
                    }
                    // After every change the first row is selected, which can move the selection
                    // away from the server the user had chosen.
                    if (lvwServer.Items.Count > 0) lvwServer.Items[0].Selected = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for two seconds before passing false for progressJobStarting
        /// through Invoke. Called on the GUI thread, it would freeze the form for that time.
        /// </summary>
        internal void JobStarting()
        {
            System.Threading.Thread.Sleep(2000);
            this.Invoke(new DelegateProgressBarVisible2(ProgressBarVisible2), this.progressJobStarting, false);
        }

        private void LoadSettingsThread()
        {
            // The splash text is set before LoadSettings so it shows while the settings load.
            UpdateSplashscreen(_statusLoadSettingsText);
            LoadSettings();
        }

        private void LoadFormThread()
        {
            // LoadForm touches controls, so this thread entry point marshals it to the GUI thread
            // and waits until it finishes.
            this.Invoke(new DelegateLoadForm(LoadForm));
        }


        /// <summary>
        /// Reads _assemblyFile, resets _nodesCount and fills trvAssembly. If the assembly cannot be
        /// opened, it shows a message and returns before any progress-bar change. Otherwise the
        /// finally block restores the bar and status label and closes the assembly, even after a
        /// logged exception.
        /// </summary>
        internal void BuildTree()
        {
            TORDARIX_Utility.Log("BuildTree - IN");
            ApprenticeServerDocument oAssy;
            int iImage = 0;

            // opening Inventor document for reading reference data
            try
            {
                oAssy = _apprentice.Open(_assemblyFile);
            }
            catch
            {
                MessageBox.Show(_myLanguage.GetString("MsgOpenFileError"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Open can also return null without throwing; both cases show the same message.
            if (oAssy == null)
            {
                MessageBox.Show(_myLanguage.GetString("MsgOpenFileError"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            iImage = GetImageIndex(oAssy);

            try
            {
                _nodesCount = 0;

                TreeNode asyNode = new TreeNode(oAssy.DisplayName, iImage, iImage);
                // The root's reference flag is fixed at false.
                asyNode.Tag = new FileAndReference(oAssy.FullFileName, string.Empty, false);
                asyNode.SelectedImageIndex = asyNode.ImageIndex;

                TORDARIX_Utility.Log("TreeViewNode: " + oAssy.FullFileName);
                
                // execute invoked delegates on GUI thread
                this.Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), this.tspProgressBar1, ProgressBarStyle.Marquee);
                this.Invoke(new DelegateProgressBarVisible(ProgressBarVisible), this.tspProgressBar1, true);
                this.Invoke(new DelegateSwitchTreeViewUpdate(SwitchTreeViewUpdate), this.trvAssembly, true);
                this.Invoke(new DelegateAddNodeToTree(AddNodeToTree), this.trvAssembly, asyNode);

                // collect all referenced files and create tree nodes
                ApprenticeServerDocument[] oDocs = new ApprenticeServerDocument[oAssy.ReferencedFiles.Count];
                int iCounter = 0;
                // ReferencedFiles is indexed from 1, so the loop runs from Count down to 1 and
                // stores the files in reverse order. With three references, oDocs holds files 3,
                // 2, 1, and the tree shows them in that order.
                for (int i = oAssy.ReferencedFiles.Count; i > 0; i--)
                {
                    oDocs[iCounter] = oAssy.ReferencedFiles[i];
                    TORDARIX_Utility.Log("\t\tReferenced file: " + oDocs[iCounter].FullFileName);
                    // update index
                    iCounter++;
                }
                
                // The top-level definition is passed unchanged through the whole recursion, so
                // every level is checked against the top assembly's BOM, not its direct parent's.
                ComponentDefinition parentAssembly = oAssy.ComponentDefinition;
                GetComponents(oDocs, asyNode, parentAssembly);
                this.Invoke(new DelegateExpandAllNodes(ExpandAllNodes), this.trvAssembly);
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log("BuildTree: " + ex.ToString());
            }

            finally
            {
                try
                {
                    // Nodes[0] is the root added above; if adding it failed, the index throws and
                    // the empty catch still lets the Close below run.
                    this.Invoke(new DelegateNodeEnsureVisible(NodeEnsureVisible), this.trvAssembly.Nodes[0]);
                    this.Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), this.tspProgressBar1, ProgressBarStyle.Blocks);
                    // The bar is filled to Maximum in block style before it is hidden.
                    this.Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), this.tspProgressBar1, this.tspProgressBar1.Maximum);
                    this.Invoke(new DelegateProgressBarVisible(ProgressBarVisible), this.tspProgressBar1, false);
                    this.Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), this.tspLabel1, _tspLabel11);
                }
                catch
                {
                }
                // Closed only after the whole recursion has finished reading references.
                oAssy.Close();
            }
        }

        /// <summary>
        /// Works depth first: each document's node is added to objParentNode before its own
        /// references are collected, so children attach to a node already in the tree. Nothing
        /// tracks visited files, so a file referenced from several places gets a node under each
        /// parent.
        /// </summary>
        private void GetComponents(ApprenticeServerDocument[] oDocs, TreeNode objParentNode, ComponentDefinition parentAssembly)
        {
            int iImage = 0;
            int iCounter = 0;

            foreach (ApprenticeServerDocument oDoc in oDocs)
            {
                iImage = GetImageIndex(oDoc);
                TreeNode objNode = new TreeNode(oDoc.DisplayName, iImage, iImage);

                try
                {
                    // If this check or the tag creation throws, the catch below still adds the
                    // node.
                    bool referenceFlag = CheckOccurrenceReferenceStatus(oDoc, parentAssembly);
                    objNode.Tag = new FileAndReference(oDoc.FullFileName, string.Empty, referenceFlag);

                    this.Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), this.tspLabel1, _tspLabel12 + " " + objNode.Text);
                    this.Invoke(new DelegateAddNodeToParent(AddNodeToParent), objParentNode, objNode);
                }
                catch (Exception ex)
                {
                    TORDARIX_Utility.Log("\t\t\tForEach - GetComp: " + oDoc.FullFileName + "\r" + ex.ToString());
                    // On failure the node is still added, but with an empty path and the flag
                    // false.
                    objNode.Tag = new FileAndReference(string.Empty, string.Empty, false);

                    this.Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), this.tspLabel1, _tspLabel12 + " " + objNode.Text);
                    this.Invoke(new DelegateAddNodeToParent(AddNodeToParent), objParentNode, objNode);
                }

                // collect all referenced files and create tree nodes
                try
                {
                    // Uses the same reverse copy of the 1-based collection as BuildTree. A
                    // document with no references gives an empty array, and the recursive call
                    // adds nothing.
                    ApprenticeServerDocument[] oDocs2 = new ApprenticeServerDocument[oDoc.ReferencedFiles.Count];
                    // iCounter is shared across the outer loop, so it must be reset for each
                    // document.
                    iCounter = 0;
                    for (int i = oDoc.ReferencedFiles.Count; i > 0; i--)
                    {
                        oDocs2[iCounter] = oDoc.ReferencedFiles[i];
                        TORDARIX_Utility.Log("\t\t\t\tReferenced file: " + oDocs2[iCounter].FullFileName);
                        // update index
                        iCounter++;
                    }
                    GetComponents(oDocs2, objNode, parentAssembly);
                }
                catch (Exception ex)
                {
                    // Errors while reading one document's references are logged and skipped, so
                    // its siblings are still processed.
                    TORDARIX_Utility.Log("GetComponents: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any BOM row for oDoc, at the top level or nested in child rows,
        /// has a structure other than Reference. parentAssembly must be an assembly definition;
        /// otherwise the as cast yields null, the BOM access throws and the catch returns false.
        /// </summary>
        private bool CheckOccurrenceReferenceStatus(ApprenticeServerDocument oDoc, ComponentDefinition parentAssembly)
        {
            try
            {
                ComponentDefinition childAssembly = oDoc.ComponentDefinition;
                AssemblyComponentDefinition currentAssembly = parentAssembly as AssemblyComponentDefinition;
                List<BOMRow> myChildRows = null;
                bool bResult = false;

                // BOMViews is indexed from 1, so this reads the first view of the assembly's BOM.
                foreach (BOMRow row in currentAssembly.BOM.BOMViews[1].BOMRows.OfType<BOMRow>())
                {
                    // Files are matched by full path with string equality, which is case
                    // sensitive.
                    if (row.ReferencedFileDescriptor.FullFileName == oDoc.FullFileName)
                    {
                        if (row.BOMStructure != BOMStructureEnum.kReferenceBOMStructure)
                        {
                            return false;
                        }
                    }

                    if (row.ChildRows != null)
                    {
                        myChildRows = row.ChildRows.OfType<BOMRow>().ToList();
                        if (myChildRows != null && myChildRows.Count > 0)
                        {
                            // RecurseChildRows returns true only when it found a non-Reference
                            // match, and in that case bResult is false.
                            if (RecurseChildRows(myChildRows, oDoc, out bResult))
                            {
                                if (!bResult) return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A BOM that can't be read marks nothing as reference only.
                TORDARIX_Utility.Log("CheckOccurrenceReferenceStatus: " + oDoc.FullFileName + "\r" + ex.ToString());
                return false;
            }
            // The result is true when no row for the file is found, or when every matching row is
            // Reference.
            return true;
        }

        /// <summary>
        /// Returns true with bResult false as soon as a non-Reference row for oDoc is found
        /// anywhere below; otherwise it returns false with bResult true. Each level is first
        /// scanned for matches and only then descended into. For example, with matching rows A
        /// (Reference) and B (Normal), the first loop passes A, stops at B and returns true.
        /// </summary>
        private bool RecurseChildRows(List<BOMRow> childRows, ApprenticeServerDocument oDoc, out bool bResult)
        {
            List<BOMRow> myChildRows;
            BOMRow row;
            foreach (BOMRow childRow in childRows)
            {
                row = childRow;
                if (row.ReferencedFileDescriptor.FullFileName == oDoc.FullFileName)
                {
                    // A Reference match only lets the scan continue; bResult is set again before
                    // any return.
                    bResult = (row.BOMStructure == BOMStructureEnum.kReferenceBOMStructure);
                    if (!bResult) return true;
                }
            }

            foreach (BOMRow childRow in childRows)
            {
                row = childRow;
                if (row.ChildRows != null)
                {
                    myChildRows = row.ChildRows.OfType<BOMRow>().ToList();
                    if (myChildRows != null && myChildRows.Count > 0)
                    {
                        if (RecurseChildRows(myChildRows, oDoc, out bResult))
                        {
                            if (!bResult) return true;
                        }
                    }
                }
            }

            // Reached only when nothing non-Reference was found, including when no row matches at
            // all.
            bResult = true;
            return false;
        }


        /// <summary>
        /// Maps the document type to an index in the tree's image list: assemblies 0, parts 2,
        /// presentations 8. Every other type falls back to 0, the same index as assemblies.
        /// </summary>
        private int GetImageIndex(ApprenticeServerDocument oDoc)
        {
            int iResult = 0;
            switch (oDoc.DocumentType)
            {
                case DocumentTypeEnum.kAssemblyDocumentObject:
                    iResult = 0;
                    break;
                case DocumentTypeEnum.kPartDocumentObject:
                    iResult = 2;
                    break;
                case DocumentTypeEnum.kPresentationDocumentObject:
                    iResult = 8;
                    break;
            }
            return iResult;
        }

        /// <summary>
        /// Returns false only when the document has at least five property sets and the fifth
        /// (indexed from 1) has the internal name compared below. In every other case, including
        /// documents with fewer sets, it returns true.
        /// </summary>
        private bool IsContentCenterPart(ApprenticeServerDocument oDoc)
        {
            PropertySet myPropset = null;

            if (oDoc.PropertySets.Count >= 5)
            {
                myPropset = oDoc.PropertySets[5];
            }
            if (myPropset != null && myPropset.InternalName == "{B9600981-DEE8-4547-8D7C-E525B3A1727A}")
            {// is content center part
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Walks the tree depth first and adds each node's InventorFile to sComponentsPaths,
        /// skipping paths already present; the shared field myFileAndReference is left holding the
        /// last node visited. Each recursive call has its own catch, so an exception ends only the
        /// rest of the collection where it occurred, and the caller continues with its next
        /// sibling.
        /// </summary>
        private void GetSubNodesPaths(TreeNodeCollection oNodes)
        {
            try
            {
                TORDARIX_Utility.Log("GetSubNodesPaths");
                foreach (TreeNode node in oNodes)
                {
                    TORDARIX_Utility.Log("ForEachNode: " + node.Text);
                    // Every node's Tag must be a FileAndReference: another type throws on the
                    // cast, and a null Tag throws on the InventorFile access.
                    myFileAndReference = (FileAndReference)node.Tag;
                    
                    if (!sComponentsPaths.Contains(myFileAndReference.InventorFile))
                        sComponentsPaths.Add(myFileAndReference.InventorFile);

                    TORDARIX_Utility.Log("FileAndRef - InventorFile: " + myFileAndReference.InventorFile);
                    GetSubNodesPaths(node.Nodes);
                }
            }
            catch (Exception ex)
            {
                TORDARIX_Utility.Log("GetSubNodesPaths: " + ex.ToString());
            }
        }
    }
}
