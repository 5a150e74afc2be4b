/*
 * Declares helper types nested in the main form. An equality comparer matches FileAndReference
 * entries on their two strings only. A set of delegate types has signatures that name the tree,
 * list, progress bar, label or button they act on. Two int-backed enums name list-item operations
 * and search kinds, and a small holder steps one tree node's image index up or down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PeldaRix {

    public partial class frmMain : Form {

        /// <summary>
        /// Two entries are equal when both InventorFile and FileReference match with ordinal string
        /// equality. OccurrenceIsReference and the drawing fields are ignored, so entries that
        /// differ only in those count as duplicates.
        /// </summary>
        internal class FileAndReferenceComparer : IEqualityComparer<FileAndReference> {
            public bool Equals(FileAndReference x, FileAndReference y) {
                // Both strings must be non-null on x, and FileReference must be non-null on y, or
                // this call throws.
                return x.FileReference.Equals(y.FileReference) && x.InventorFile.Equals(y.InventorFile);
            }
            public int GetHashCode(FileAndReference obj) {
                // Adding the two hashes makes swapped values collide, but the result stays
                // consistent with Equals because it hashes the same two fields.
                return obj.InventorFile.GetHashCode() + obj.FileReference.GetHashCode();
            }
        }

        /// <summary>
        /// Each delegate type takes the control or node it works on as a parameter. The ones that
        /// return a value (the list items, a node tag, a tree node, an exists check) let a caller
        /// get that value back from the call.
        /// </summary>
        private delegate void DelegateAddItemsToListView(ListViewItem argItem, ListView argList);
        private delegate void DelegateAddNodeToParent(TreeNode argParentNode, TreeNode argChildNode);
        private delegate void DelegateAddNodeToTree(TreeView argTreeView, TreeNode argChildNode);
        private delegate void DelegateChangeNodeImageIndex(TreeNode oNode);
        private delegate void DelegateCheckAllNodes2(TreeView oTreeView);
        private delegate void DelegateEndProgram();
        private delegate void DelegateExpandAllNodes(TreeView argTreeView);
        private delegate List<ListViewItem> DelegateGetListViewItems(ListView oListView);
        private delegate FileAndReference DelegateGetNodeTag(int oNodeIndex);
        private delegate TreeNode DelegateGetTreeViewNode(int oNodeIndex);
        private delegate bool DelegateListViewItemExists(string sItemText, ListView oListView);
        private delegate void DelegateListViewUpdate(ListView oListView, bool bStart);
        private delegate void DelegateLoadForm();
        private delegate void DelegateLoadSettings();
        private delegate void DelegateNodeEnsureVisible(TreeNode argNode);
        private delegate void DelegateProgressBarVisible(ToolStripProgressBar argProgressBar, bool argVisible);
        private delegate void DelegateProgressBarVisible2(ProgressBar argProgress, bool argVisible);
        private delegate void DelegateReadMessageFile(string Filename);
        private delegate void DelegateRefreshButtonClick();
        private delegate void DelegateSetImageIndex(Button argButton, int argImageIndex);
        private delegate void DelegateSetLabelTextAligment(ToolStripLabel oLabel, bool bRight);
        private delegate void DelegateSetNodeTag(int oNodeIndex, FileAndReference oTag);
        private delegate void DelegateSetPicture();
        private delegate void DelegateSetProgressBarMaximum(ToolStripProgressBar argProgressBar, int argMaximum);
        private delegate void DelegateSetProgressBarStyle(ToolStripProgressBar argProgressBar, ProgressBarStyle argStyle);
        private delegate void DelegateSetProgressBarValue(ToolStripProgressBar oProgress, int iValue);
        private delegate void DelegateSetServerListViewItem(ListViewItem argItem);
        private delegate void DelegateSetStatusLabelText(ToolStripStatusLabel oLabel, string sText);
        private delegate void DelegateSwitchButton(Button oButton, bool bVisible);
        private delegate void DelegateSwitchTreeViewUpdate(TreeView argTreeView, bool argBegin);
        private delegate void DelegateTreeViewUpdate(TreeView oTreeView, bool bStart);

        /// <summary>
        /// Parameterless public callback type that carries no result data.
        /// </summary>
        public delegate void GetDrawingsFinished();

        /// <summary>
        /// The values are fixed explicitly to 0, 1 and 2, so casts from int map the same way even
        /// if the members are reordered.
        /// </summary>
        private enum ListViewItemOperation : int {
            Add = 0,
            Edit = 1,
            Delete = 2,
        }

        /// <summary>
        /// The same explicit numbering applies here: 0 directory, 1 assembly, 2 vault.
        /// </summary>
        internal enum SearchTypeEnum : int {
            DirectorySearch = 0,
            AssemblySearch = 1,
            VaultSearch = 2,
        }

        private delegate void delegateShowPopupNotification(string sMessage, int iDuration, string sImage);

        /// <summary>
        /// The node whose image IterateNodes switches on the UI thread: to its "_Trans" image
        /// (no drawings found), or back to the plain one.
        /// </summary>
        private sealed class NodeImageSwitch {
            /// <summary>
            /// This must be set before either method is called, or the call throws.
            /// </summary>
            public TreeNode oNode;

            public void ShowNoDrawingsImage() {
                // This relies on the image list holding each "_Trans" variant directly after its
                // plain image, e.g. index 4 becomes 5. SelectedImageIndex is set to match so the
                // icon does not change when the node is selected.
                oNode.ImageIndex++;
                oNode.SelectedImageIndex = oNode.ImageIndex;
            }

            public void ShowDrawingsImage() {
                // Steps back one slot, e.g. 5 becomes 4. Calls must alternate with
                // ShowNoDrawingsImage, because two calls in the same direction move two slots and
                // land on an unrelated image.
                oNode.ImageIndex--;
                oNode.SelectedImageIndex = oNode.ImageIndex;
            }
        }
    }
}
