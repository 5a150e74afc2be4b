using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServices;
using PeldaRixConfiguration;
using PeldaRixDll;
using File = System.IO.File;

namespace PeldaRix
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Opens the drawing with Apprentice and records which component it references in
		/// _drawingReferences, together with the sheet format, orientation and count of its first
		/// sheet. Returns false when the drawing cannot be opened or when no matching component is
		/// found. A null argListViewItem is accepted except where the folder tab path replaces it.
		/// </summary>
		private bool GetFileAndReference(string argFilePath, ListViewItem argListViewItem, List<FileAndReference> componentObjects)
		{
			try
			{
				FileAndReference fileAndReference = null;
				bool flag = false;
				try
				{
					_drawing = (Inventor.ApprenticeServerDrawingDocument)_apprentice.Open(argFilePath);
				}
				catch
				{
					TORDARIX_Utility.Log("Failed to open with Apprentice: " + argFilePath);
					argListViewItem.Tag = null;
					return false;
				}
				TORDARIX_Utility.Log("ReferencedFilesCount: " + _drawing.ReferencedFiles.Count.ToString());
				// With no referenced files, the drawing can still match only when both FastSearch
				// and EqualName are set. In that case it falls through to the comparison by name
				// only.
				if (_drawing.ReferencedFiles.Count <= 0 && (!_converterSettings.FastSearch || !_converterSettings.EqualName))
				{
					if (argListViewItem != null)
					{
						argListViewItem.Tag = null;
					}
				}
				else
				{
					if (_drawing.ReferencedFiles.Count > 0)
					{
						if (componentObjects != null)
						{
							fileAndReference = null;
							foreach (Inventor.ApprenticeServerDocument apprenticeServerDocument in _drawing.ReferencedFiles)
							{
								foreach (FileAndReference fileAndReference2 in componentObjects)
								{
									// Assembly and part entries must match the drawing's
									// referenced file by full path, ignoring case. A presentation
									// (.ipn) entry that the drawing references instead takes the
									// first assembly or part that the presentation references.
									if (Path.GetExtension(fileAndReference2.InventorFile).ToLower() == ".iam" || Path.GetExtension(fileAndReference2.InventorFile).ToLower() == ".ipt")
									{
										if (apprenticeServerDocument.FullFileName.ToLower().Equals(fileAndReference2.InventorFile.ToLower()))
										{
											fileAndReference = fileAndReference2;
											TORDARIX_Utility.Log("ReferencedFile: " + apprenticeServerDocument.FullFileName + " referenced by " + argFilePath);
											// This break leaves only the inner loop, so later
											// referenced files keep overwriting fileAndReference.
											// The last match found wins.
											break;
										}
									}
									else if (Path.GetExtension(fileAndReference2.InventorFile).ToLower() == ".ipn" && apprenticeServerDocument.FullFileName.ToLower().Equals(fileAndReference2.InventorFile.ToLower()))
									{
										foreach (Inventor.ApprenticeServerDocument apprenticeServerDocument2 in apprenticeServerDocument.ReferencedDocuments.OfType<Inventor.ApprenticeServerDocument>())
										{
											if (Path.GetExtension(apprenticeServerDocument2.FullFileName).ToLower() == ".iam" || Path.GetExtension(apprenticeServerDocument2.FullFileName).ToLower() == ".ipt")
											{
												fileAndReference = new FileAndReference(apprenticeServerDocument2.FullFileName, "", fileAndReference2.OccurrenceIsReference);
												TORDARIX_Utility.Log("ReferencedFile: " + apprenticeServerDocument2.FullFileName + " referenced by " + argFilePath);
												break;
											}
										}
									}
								}
							}
						}
						else
						{
							fileAndReference = null;
							foreach (Inventor.ApprenticeServerDocument apprenticeServerDocument3 in _drawing.ReferencedFiles)
							{
								if (Path.GetExtension(apprenticeServerDocument3.FullFileName).ToLower() == ".iam" || Path.GetExtension(apprenticeServerDocument3.FullFileName).ToLower() == ".ipt")
								{
									fileAndReference = new FileAndReference(apprenticeServerDocument3.FullFileName, "", false);
									TORDARIX_Utility.Log("ReferencedFile: " + apprenticeServerDocument3.FullFileName + " referenced by " + argFilePath);
									break;
								}
								// ReferencedDocuments is indexed from 1 as a COM collection. An
								// .ipn with no referenced documents throws here, and the outer
								// catch then returns false.
								if (Path.GetExtension(apprenticeServerDocument3.FullFileName).ToLower() == ".ipn" && Path.GetExtension(apprenticeServerDocument3.ReferencedDocuments[1].FullFileName).ToLower() == ".iam")
								{
									fileAndReference = new FileAndReference(apprenticeServerDocument3.ReferencedDocuments[1].FullFileName, "", false);
									TORDARIX_Utility.Log("ReferencedFile: " + apprenticeServerDocument3.ReferencedDocuments[1].FullFileName + " referenced by " + argFilePath);
									break;
								}
							}
						}
					}
					else if (_converterSettings.FastSearch && _converterSettings.EqualName)
					{
						foreach (string text in sComponentsPaths)
						{
							// The comparison is by file name without extension and is
							// case-sensitive. For example, drawing "A100.idw" matches component
							// "C:\parts\A100.ipt" but not "a100.ipt".
							if (Path.GetFileNameWithoutExtension(_drawing.FullFileName).Equals(Path.GetFileNameWithoutExtension(text)))
							{
								fileAndReference = new FileAndReference(text, "", false);
								TORDARIX_Utility.Log(string.Concat(new object[]
								{
									"ReferencedFile (comparison by name only!): ",
									fileAndReference,
									" referenced by ",
									_drawing.FullFileName
								}));
								break;
							}
						}
					}
					if (fileAndReference == null)
					{
						if (argListViewItem != null)
						{
							argListViewItem.Tag = null;
						}
						return false;
					}
					TORDARIX_Utility.Log("Add to reference list...");
					bool flag2 = false;
					try
					{
						// Each later step writes to the last list entry. If this Add throws, those
						// steps would modify whatever entry was previously last, and the RemoveAt
						// below would also remove that earlier entry.
						_drawingReferences.Add(new FileAndReference(fileAndReference.InventorFile, argFilePath, fileAndReference.OccurrenceIsReference));
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("new FileAndReference Error: " + ex.ToString());
						flag2 = true;
					}
					try
					{
						// Sheets is a 1-based COM collection, so only the first sheet's size and
						// orientation are recorded.
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetFormat = _drawing.Sheets[1].Size.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetSize Error: " + ex.ToString());
						flag2 = true;
					}
					try
					{
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetOrientation = _drawing.Sheets[1].Orientation.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetOrientation Error: " + ex.ToString());
						flag2 = true;
					}
					try
					{
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetsCount = _drawing.Sheets.Count.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetSheetCount Error: " + ex.ToString());
						flag2 = true;
					}
					// Any failure while filling the sheet data removes the whole entry. Even so,
					// the method still returns true.
					if (flag2)
					{
						TORDARIX_Utility.Log("Err - Remove last item");
						_drawingReferences.RemoveAt(_drawingReferences.Count - 1);
					}
					TORDARIX_Utility.Log("drawingReferencesCount: " + _drawingReferences.Count.ToString());
					if (SelectedTab == tabFolder)
					{
						TORDARIX_Utility.Log("Folder oriented...");
						argListViewItem = new ListViewItem(argFilePath);
						// flag is set to false above and never changes, so the folder list item is
						// built but never filled or added.
						if (flag)
						{
							argListViewItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetsCount);
							argListViewItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetFormat);
							argListViewItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetOrientation);
							argListViewItem.Tag = _drawingReferences[_drawingReferences.Count - 1].InventorFile;
							if (argListViewItem.Text.ToLower().EndsWith(".idw"))
							{
								argListViewItem.ImageIndex = 6;
							}
							else if (argListViewItem.Text.ToLower().EndsWith(".dwg"))
							{
								argListViewItem.ImageIndex = 8;
							}
							AddItemsToListView(argListViewItem, lvwDrawings);
						}
					}
				}
			}
			catch (Exception ex)
			{
				TORDARIX_Utility.Log("Add GetFileAndReference: \r\r" + ex.ToString());
				if (argListViewItem != null)
				{
					argListViewItem.Tag = null;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs off the UI thread, so every control access goes through Invoke. The root node is
		/// index 0, and ForAllNodes then visits its descendants depth-first using the same
		/// _currentNodeIndex counter that drives the progress bar. _nodesCount is expected to equal
		/// the total number of nodes in the tree.
		/// </summary>
		private void CompareReferences()
		{
			TreeNode node = null;
			try
			{
				TORDARIX_Utility.Log("Compare References - IN");
				_currentNodeIndex = 0;
				frmMain.DelegateSetProgressBarStyle method = new frmMain.DelegateSetProgressBarStyle(SetProgressBarStyle);
				object[] args = new object[]
				{
					tspProgressBar1,
					ProgressBarStyle.Blocks
				};
				Invoke(method, args);
				frmMain.DelegateProgressBarVisible method2 = new frmMain.DelegateProgressBarVisible(ProgressBarVisible);
				args = new object[]
				{
					tspProgressBar1,
					true
				};
				Invoke(method2, args);
				frmMain.DelegateSetProgressBarMaximum method3 = new frmMain.DelegateSetProgressBarMaximum(SetProgressBarMaximum);
				args = new object[]
				{
					tspProgressBar1,
					_nodesCount
				};
				Invoke(method3, args);
				frmMain.DelegateSetStatusLabelText method4 = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
				args = new object[]
				{
					tspLabel3,
					_tspLabel31
				};
				Invoke(method4, args);
				frmMain.DelegateSetStatusLabelText method5 = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
				args = new object[]
				{
					tspLabel3,
					_tspLabel32 + " " + _currentNodeIndex.ToString() + " " + _tspLabel34 + " " + _nodesCount.ToString()
				};
				Invoke(method5, args);
				frmMain.DelegateGetNodeTag method6 = new frmMain.DelegateGetNodeTag(GetNodeTag);
				args = new object[]
				{
					_currentNodeIndex
				};
				_currentFileAndReference = (FileAndReference)Invoke(method6, args);
				frmMain.DelegateSetNodeTag method7 = new frmMain.DelegateSetNodeTag(SetNodeTag);
				args = new object[]
				{
					_currentNodeIndex,
					_currentFileAndReference
				};
				Invoke(method7, args);
				// The node's tag is replaced by the drawing reference found for its file, or by
				// null when no drawing references it. A null tag marks the node through
				// ChangeNodeImageIndex.
				_currentFileAndReference = CheckCurrentNode(_currentFileAndReference.InventorFile);
				frmMain.DelegateGetTreeViewNode method8 = new frmMain.DelegateGetTreeViewNode(GetTreeViewNode);
				args = new object[]
				{
					_currentNodeIndex
				};
				node = (TreeNode)Invoke(method8, args);
				if (_currentFileAndReference == null)
				{
					frmMain.DelegateChangeNodeImageIndex method9 = new frmMain.DelegateChangeNodeImageIndex(ChangeNodeImageIndex);
					args = new object[]
					{
						node
					};
					Invoke(method9, args);
				}
				frmMain.DelegateSetNodeTag method10 = new frmMain.DelegateSetNodeTag(SetNodeTag);
				args = new object[]
				{
					_currentNodeIndex,
					_currentFileAndReference
				};
				Invoke(method10, args);
				_currentNodeIndex++;
				frmMain.DelegateSetProgressBarValue method11 = new frmMain.DelegateSetProgressBarValue(SetProgressBarValue);
				args = new object[]
				{
					tspProgressBar1,
					_currentNodeIndex
				};
				Invoke(method11, args);
				ForAllNodes(node.Nodes);
				frmMain.DelegateSetStatusLabelText method12 = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
				args = new object[]
				{
					tspLabel3,
					""
				};
				Invoke(method12, args);
			}
			catch (Exception ex)
			{
				TORDARIX_Utility.Log("Compare References: " + ex.ToString());
			}
			finally
			{
				frmMain.DelegateTreeViewUpdate method13 = new frmMain.DelegateTreeViewUpdate(TreeViewUpdate);
				object[] args = new object[]
				{
					trvAssembly,
					false
				};
				Invoke(method13, args);
				frmMain.DelegateSetLabelTextAligment method14 = new frmMain.DelegateSetLabelTextAligment(SetLabelTextAligment);
				args = new object[]
				{
					tspLabel1,
					false
				};
				Invoke(method14, args);
				frmMain.DelegateSetStatusLabelText method15 = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
				args = new object[]
				{
					tspLabel1,
					_tspLabel13
				};
				Invoke(method15, args);
				frmMain.DelegateProgressBarVisible method16 = new frmMain.DelegateProgressBarVisible(ProgressBarVisible);
				args = new object[]
				{
					tspProgressBar1,
					false
				};
				Invoke(method16, args);
				frmMain.DelegateCheckAllNodes2 method17 = new frmMain.DelegateCheckAllNodes2(CheckAllNodes2);
				args = new object[]
				{
					trvAssembly
				};
				Invoke(method17, args);
				// The "no drawing found" dialog appears only for the assembly tab, and only when
				// the search added no drawings.
				if (SelectedTab == tabProject && lvwDrawings.Items.Count == 0)
				{
					MethodInvoker method18 = delegate()
					{
						this.ShowNoDrawingFoundDialog(frmMain.SearchTypeEnum.AssemblySearch, this);
					};
					Invoke(method18);
				}
				MethodInvoker method19 = delegate()
				{
					cmdAbortSearch.Visible = false;
				};
				Invoke(method19);
				TORDARIX_Utility.Log("Compare References - OUT");
			}
		}

		/// <summary>
		/// Recursive depth-first walk. The empty catch stops the walk at the first node whose tag
		/// is null or is not a FileAndReference, and it skips that node's remaining siblings at the
		/// current level.
		/// </summary>
		private void ForAllNodes(TreeNodeCollection oNodes)
		{
			try
			{
				foreach (object obj in oNodes)
				{
					TreeNode treeNode = (TreeNode)obj;
					frmMain.DelegateSetStatusLabelText method = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
					object[] args = new object[]
					{
						tspLabel3,
						_nodesCount.ToString() + ": " + _currentNodeIndex.ToString()
					};
					Invoke(method, args);
					_currentFileAndReference = (FileAndReference)treeNode.Tag;
					// A node already set to null by an earlier pass throws on .InventorFile here
					// and ends the walk.
					_currentFileAndReference = CheckCurrentNode(_currentFileAndReference.InventorFile);
					treeNode.Tag = _currentFileAndReference;
					if (_currentFileAndReference == null)
					{
						frmMain.DelegateChangeNodeImageIndex method2 = new frmMain.DelegateChangeNodeImageIndex(ChangeNodeImageIndex);
						args = new object[]
						{
							treeNode
						};
						Invoke(method2, args);
					}
					_currentNodeIndex++;
					frmMain.DelegateSetProgressBarValue method3 = new frmMain.DelegateSetProgressBarValue(SetProgressBarValue);
					args = new object[]
					{
						tspProgressBar1,
						_currentNodeIndex
					};
					Invoke(method3, args);
					ForAllNodes(treeNode.Nodes);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the first reference whose component path equals argFile exactly, with case
		/// respected, or null when none matches.
		/// </summary>
		private FileAndReference CheckCurrentNode(string argFile)
		{
			try
			{
				foreach (FileAndReference fileAndReference in _drawingReferences)
				{
					if (fileAndReference.InventorFile == argFile)
					{
						return fileAndReference;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Collects every distinct drawing reference for one component. Duplicates are judged by
		/// FileAndReferenceComparer. Returns null only when the loop throws.
		/// </summary>
		private List<FileAndReference> GetAllReferencesForCurrentNode(string argFile)
		{
			List<FileAndReference> result;
			try
			{
				List<FileAndReference> list = new List<FileAndReference>();
				foreach (FileAndReference fileAndReference in _drawingReferences)
				{
					if (fileAndReference.InventorFile == argFile && !list.Contains(fileAndReference, new frmMain.FileAndReferenceComparer()))
					{
						list.Add(fileAndReference);
					}
				}
				result = list;
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Reads "&lt;sTarget&gt;Report.xml" into _reportClass and returns false as soon as any
		/// reported file failed. An empty report counts as success.
		/// </summary>
		private bool CheckSuccess(string sTarget)
		{
			object obj = null;
			_reportClass = new FX64JobReport();
			if (GetObjectFromXML(sTarget + "Report.xml", out obj, ((object)_reportClass).GetType())) _reportClass = (FX64JobReport)obj;
			foreach (FX64JobReportFile reportFile in _reportClass.ReportFiles)
			{
				if (!reportFile.FileSucessfull)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the vault tree depth-first and searches for drawings for every checked node,
		/// advancing the progress bar by one for each checked node. Unchecked nodes are still
		/// descended into. Any exception silently ends the walk.
		/// </summary>
		private void IterateNodes(TreeNodeCollection argNodes)
		{
			try
			{
				IEnumerator enumerator = argNodes.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						MethodInvoker method = null;
						MethodInvoker method2 = null;
						h nodeState = new h();
						nodeState.oNode = (TreeNode)enumerator.Current;
						if (nodeState.oNode.Checked)
						{
							TORDARIX_Utility.Log("IterateNodes - Node: " + nodeState.oNode.Tag.ToString());
							frmMain.DelegateSetStatusLabelText method3 = new frmMain.DelegateSetStatusLabelText(SetStatusLabelText);
							object[] args = new object[]
							{
								tspLabel1,
								_tspLabel1 + " " + nodeState.oNode.Text
							};
							Invoke(method3, args);
							frmMain.DelegateSetProgressBarValue method4 = new frmMain.DelegateSetProgressBarValue(SetProgressBarValue);
							args = new object[]
							{
								tspProgressBar1,
								tspProgressBar1.Value + 1
							};
							Invoke(method4, args);
							if (!GetFileDrawingsDLL((Autodesk.Connectivity.WebServices.File)nodeState.oNode.Tag))
							{
								// Image indices are paired: an even index marks a node with
								// drawings and an odd one (the "_Trans" image) a node without.
								// The icon is switched only when it disagrees with the result.
								bool flag = nodeState.oNode.ImageIndex % 2 == 0;
								if (flag)
								{
									if (method == null)
									{
										method = new MethodInvoker(nodeState.dg);
									}
									BeginInvoke(method);
								}
							}
							else
							{
								bool flag = nodeState.oNode.ImageIndex % 2 != 0;
								if (flag)
								{
									if (method2 == null)
									{
										method2 = new MethodInvoker(nodeState.dh);
									}
									BeginInvoke(method2);
								}
							}
						}
						IterateNodes(nodeState.oNode.Nodes);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Queries the vault for files that depend on argFile, then adds each parent drawing to
		/// lvwDrawings once, matched by name. Returns true if at least one drawing passed the name
		/// filter, even one already listed. Any service error yields false.
		/// </summary>
		private bool GetFileDrawingsDLL(Autodesk.Connectivity.WebServices.File argFile)
		{
			bool result = false;
			if (argFile != null)
			{
				try
				{
					FileAssocArray[] latestFileAssociationsByMasterIds = Vault.con.WebServiceManager.DocumentService.GetLatestFileAssociationsByMasterIds(new long[]
					{
						argFile.MasterId
					}, FileAssociationTypeEnum.None, false, FileAssociationTypeEnum.Dependency, false, true, false, false);
					if (latestFileAssociationsByMasterIds.Length < 1 || latestFileAssociationsByMasterIds[0] == null || latestFileAssociationsByMasterIds[0].FileAssocs == null)
					{
						result = false;
					}
					else
					{
						FileAssoc[] fileAssocs = latestFileAssociationsByMasterIds[0].FileAssocs;
						int i = 0;
						while (i < fileAssocs.Length)
						{
							FileAssoc fileAssoc = fileAssocs[i];
							if (!(fileAssoc == null))
							{
								string text = (bSearchDWG ? "dwg" : "idw");
								// .idw parents are always accepted. When bSearchDWG is set, .dwg
								// parents are accepted as well.
								if (fileAssoc != null && fileAssoc.CldFile.MasterId == argFile.MasterId && (fileAssoc.ParFile.Name.ToLower().EndsWith("idw") || fileAssoc.ParFile.Name.ToLower().EndsWith(text)))
								{
									Autodesk.Connectivity.WebServices.File latestFileByMasterId = Vault.con.WebServiceManager.DocumentService.GetLatestFileByMasterId(fileAssoc.ParFile.MasterId);
									if (!ApplyNameFilter(fileAssoc.ParFile.Name))
									{
										frmMain.DelegateListViewItemExists method = new frmMain.DelegateListViewItemExists(ListViewItemExists);
										object[] args = new object[]
										{
											fileAssoc.ParFile.Name,
											lvwDrawings
										};
										bool flag = (bool)Invoke(method, args);
										if (!flag)
										{
											ListViewItem listViewItem = new ListViewItem(fileAssoc.ParFile.Name);
											if (listViewItem.Text.ToLower().EndsWith("idw"))
											{
												listViewItem.ImageIndex = 6;
											}
											else if (listViewItem.Text.ToLower().EndsWith("dwg"))
											{
												listViewItem.ImageIndex = 8;
											}
											listViewItem.SubItems.Add(fileAssoc.ParFile.VerNum.ToString());
											listViewItem.SubItems.Add(fileAssoc.ParFile.CreateUserName);
											// A file that is both locked and checked out gets two
											// date and status pairs, so its row has extra columns.
											// The checked-out blue colour overrides the locked
											// green.
											if (fileAssoc.ParFile.CheckedOut || fileAssoc.ParFile.Locked)
											{
												if (fileAssoc.ParFile.Locked)
												{
													listViewItem.SubItems.Add(fileAssoc.ParFile.CkInDate.ToShortDateString() + " " + fileAssoc.ParFile.CkInDate.ToShortTimeString());
													listViewItem.SubItems.Add(_lockedString);
													listViewItem.ForeColor = Color.Green;
												}
												if (fileAssoc.ParFile.CheckedOut)
												{
													listViewItem.SubItems.Add(fileAssoc.ParFile.CreateDate.ToShortDateString() + " " + fileAssoc.ParFile.CreateDate.ToShortTimeString());
													listViewItem.SubItems.Add(_checkedOutString);
													listViewItem.Font = new Font(listViewItem.Font, FontStyle.Bold);
													listViewItem.ForeColor = Color.Blue;
												}
											}
											else
											{
												listViewItem.SubItems.Add(fileAssoc.ParFile.CkInDate.ToShortDateString() + " " + fileAssoc.ParFile.CkInDate.ToShortTimeString());
												listViewItem.SubItems.Add(_noString);
												listViewItem.Font = new Font(listViewItem.Font, FontStyle.Regular);
												listViewItem.ForeColor = Color.Black;
											}
											// The final 1 is passed through as shown. Its meaning
											// is defined in VaultFile.
											listViewItem.Tag = new VaultFile(argFile.Id, fileAssoc.ParFile.Id, fileAssoc.ParFile.FolderId, 1);
											frmMain.DelegateAddItemsToListView method2 = new frmMain.DelegateAddItemsToListView(AddItemsToListView);
											args = new object[]
											{
												listViewItem,
												lvwDrawings
											};
											Invoke(method2, args);
										}
										result = true;
									}
								}
							}
							i++;
						}
					}
				}
				catch
				{
				}
			}
			return result;
		}

		/// <summary>
		/// The ignore list is re-read only when the file was written after the last read. A missing
		/// file keeps the previous list, which may be null. Blank lines are dropped, and other
		/// lines are kept untrimmed.
		/// </summary>
		public List<string> NameFilter
		{
			get
			{
				string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Config\\ignorelist.txt";
				bool flag = File.Exists(text);
				if (flag)
				{
					bool flag2 = nameFilter == null || new FileInfo(text).LastWriteTime.Ticks > lastread;
					if (flag2)
					{
						string[] array = File.ReadAllLines(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Config\\ignorelist.txt");
						// The read time, not the file's write time, is stored. A file written
						// during or just before the read can therefore be missed until its next
						// change.
						lastread = DateTime.Now.Ticks;
						bool flag3 = array.Length > 0;
						if (flag3)
						{
							nameFilter = new List<string>();
							foreach (string text2 in array)
							{
								bool flag4 = text2.Trim() != "";
								if (flag4)
								{
									nameFilter.Add(text2);
								}
							}
						}
						else
						{
							nameFilter = new List<string>();
						}
					}
				}
				return nameFilter;
			}
		}

		/// <summary>
		/// Returns true when the name without extension matches any ignore pattern. Patterns are
		/// "*x*" (contains), "*x" (ends with), "x*" (starts with), or an exact match, all
		/// case-sensitive. For example, "*_old" ignores "A100_old.idw". Any inner "*" is removed
		/// before comparing.
		/// </summary>
		private bool ApplyNameFilter(string name)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(name);
			bool flag = NameFilter != null && NameFilter.Count > 0;
			if (flag)
			{
				foreach (string text in NameFilter)
				{
					bool flag2 = text.StartsWith("*") && text.EndsWith("*");
					if (flag2)
					{
						if (fileNameWithoutExtension.Contains(text.Replace("*", "")))
						{
							return true;
						}
					}
					else if (text.StartsWith("*"))
					{
						if (fileNameWithoutExtension.EndsWith(text.Replace("*", "")))
						{
							return true;
						}
					}
					else if (text.EndsWith("*"))
					{
						if (fileNameWithoutExtension.StartsWith(text.Replace("*", "")))
						{
							return true;
						}
					}
					else if (fileNameWithoutExtension.Equals(text))
					{
						return true;
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Checks for write access by creating and then deleting a marker file. Any exception
		/// counts as no access. A file already present with that name is overwritten and deleted.
		/// </summary>
		private bool readAndWritePermissionInFolder(string FolderPath)
		{
			bool result = false;
			bool flag = Directory.Exists(FolderPath);
			if (flag)
			{
				try
				{
					FileStream fileStream = File.Create(FolderPath + "\\FX64TestPermissionsFile.txt");
					fileStream.Close();
					bool flag2 = File.Exists(FolderPath + "\\FX64TestPermissionsFile.txt");
					if (flag2)
					{
						File.Delete(FolderPath + "\\FX64TestPermissionsFile.txt");
					}
					result = true;
				}
				catch
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Marks every server row as "Down" and then deletes the status message file. The
		/// File.Delete call throws if the Status folder is missing.
		/// </summary>
		private void SendHeartBeat()
		{
			foreach (object obj in lvwServer.Items)
			{
				((ListViewItem)obj).SubItems[1].Text = "Down";
			}
			string path = Path.Combine(_serverExchangeFolder, "Status\\MessageFile.txt");
			File.Delete(path);
		}

		private void fswStatusMessageWatcher_Created(object sender, FileSystemEventArgs e)
		{
			Console.WriteLine("MessageFileCreatedEvent");
			// Waits briefly so the writer can finish the file before it is read.
			Thread.Sleep(500);
			readMessageFile(e.FullPath);
		}

		private frmMain.GetDrawingsFinished r;
	}
}
