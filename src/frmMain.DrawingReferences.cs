/*
 * Links drawings to the Inventor models they show, and uses those links to mark the assembly tree
 * and fill the drawings list. GetFileAndReference opens one drawing with Apprentice, picks a model
 * file it references, and adds a drawing/model pair with first-sheet data to the shared
 * _drawingReferences list. CompareReferences then walks the tree in depth-first order and replaces
 * each node's tag with the first matching entry from that list, so the list must be filled first.
 * IterateNodes asks Vault which drawings depend on each checked node's file and lists those not
 * matched by the ignore-list patterns. The remaining helpers test folder write access, handle the
 * server status message file and react when that file is created.
 */
using System;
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
		/// Returns false when the drawing cannot be opened or no model is found, and clears the
		/// list item's tag in those cases. Success appends one entry to _drawingReferences. A
		/// drawing with no references, outside the fast name search, only has its tag cleared and
		/// still reaches the final return true.
		/// </summary>
		private bool GetFileAndReference(string argFilePath, ListViewItem argListViewItem, List<FileAndReference> componentObjects)
		{
			try
			{
				FileAndReference fileAndReference = null;
				bool bAddFolderListItem = false;
				try
				{
					// _drawing is a shared field that each call overwrites, so later steps in this
					// method always read the drawing opened here.
					_drawing = (Inventor.ApprenticeServerDrawingDocument)_apprentice.Open(argFilePath);
				}
				catch
				{
					TORDARIX_Utility.Log("Failed to open with Apprentice: " + argFilePath);
					argListViewItem.Tag = null;
					return false;
				}
				TORDARIX_Utility.Log("ReferencedFilesCount: " + _drawing.ReferencedFiles.Count.ToString());
				// The fast name search is the only way a drawing without references can still get
				// a model.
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
							// Each break leaves only the innermost loop. The outer loop goes on,
							// so a later referenced file that matches replaces an earlier match.
							foreach (Inventor.ApprenticeServerDocument referencedFile in _drawing.ReferencedFiles)
							{
								foreach (FileAndReference componentObject in componentObjects)
								{
									// Assembly and part entries must match the drawing's
									// referenced file by full path, ignoring case. A presentation
									// (.ipn) entry that the drawing references instead takes the
									// first assembly or part that the presentation references.
									if (Path.GetExtension(componentObject.InventorFile).ToLower() == ".iam" || Path.GetExtension(componentObject.InventorFile).ToLower() == ".ipt")
									{
										if (referencedFile.FullFileName.ToLower().Equals(componentObject.InventorFile.ToLower()))
										{
											fileAndReference = componentObject;
											TORDARIX_Utility.Log("ReferencedFile: " + referencedFile.FullFileName + " referenced by " + argFilePath);
											break;
										}
									}
									else if (Path.GetExtension(componentObject.InventorFile).ToLower() == ".ipn" && referencedFile.FullFileName.ToLower().Equals(componentObject.InventorFile.ToLower()))
									{
										// The new entry keeps the OccurrenceIsReference flag of
										// the presentation entry that led to this model.
										foreach (Inventor.ApprenticeServerDocument presentationReference in referencedFile.ReferencedDocuments.OfType<Inventor.ApprenticeServerDocument>())
										{
											if (Path.GetExtension(presentationReference.FullFileName).ToLower() == ".iam" || Path.GetExtension(presentationReference.FullFileName).ToLower() == ".ipt")
											{
												fileAndReference = new FileAndReference(presentationReference.FullFileName, "", componentObject.OccurrenceIsReference);
												TORDARIX_Utility.Log("ReferencedFile: " + presentationReference.FullFileName + " referenced by " + argFilePath);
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
							// Without a component list the first referenced assembly or part is
							// taken, or a presentation whose first referenced document is an
							// assembly. The loop stops at the first hit.
							foreach (Inventor.ApprenticeServerDocument referencedFile in _drawing.ReferencedFiles)
							{
								if (Path.GetExtension(referencedFile.FullFileName).ToLower() == ".iam" || Path.GetExtension(referencedFile.FullFileName).ToLower() == ".ipt")
								{
									fileAndReference = new FileAndReference(referencedFile.FullFileName, "", false);
									TORDARIX_Utility.Log("ReferencedFile: " + referencedFile.FullFileName + " referenced by " + argFilePath);
									break;
								}
								// Inventor collections are 1-based, so index 1 is the
								// presentation's first referenced document.
								if (Path.GetExtension(referencedFile.FullFileName).ToLower() == ".ipn" && Path.GetExtension(referencedFile.ReferencedDocuments[1].FullFileName).ToLower() == ".iam")
								{
									fileAndReference = new FileAndReference(referencedFile.ReferencedDocuments[1].FullFileName, "", false);
									TORDARIX_Utility.Log("ReferencedFile: " + referencedFile.ReferencedDocuments[1].FullFileName + " referenced by " + argFilePath);
									break;
								}
							}
						}
					}
					else if (_converterSettings.FastSearch && _converterSettings.EqualName)
					{
						// Compares base names without extension, case-sensitively. For example,
						// Frame.idw pairs with the first path whose name is Frame, such as
						// C:\Models\Frame.iam.
						foreach (string componentPath in sComponentsPaths)
						{
							if (Path.GetFileNameWithoutExtension(_drawing.FullFileName).Equals(Path.GetFileNameWithoutExtension(componentPath)))
							{
								fileAndReference = new FileAndReference(componentPath, "", false);
								TORDARIX_Utility.Log("ReferencedFile (comparison by name only!): " + fileAndReference + " referenced by " + _drawing.FullFileName);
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
					bool bSheetDataFailed = false;
					try
					{
						// The stored pair holds the model path as InventorFile and this drawing's
						// path as its reference.
						_drawingReferences.Add(new FileAndReference(fileAndReference.InventorFile, argFilePath, fileAndReference.OccurrenceIsReference));
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("new FileAndReference Error: " + ex.ToString());
						bSheetDataFailed = true;
					}
					// All three sheet values come from the first sheet, except the count, which
					// covers every sheet. Each read has its own try, so every failure is logged
					// before the entry is dropped.
					try
					{
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetFormat = _drawing.Sheets[1].Size.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetSize Error: " + ex.ToString());
						bSheetDataFailed = true;
					}
					try
					{
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetOrientation = _drawing.Sheets[1].Orientation.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetOrientation Error: " + ex.ToString());
						bSheetDataFailed = true;
					}
					try
					{
						_drawingReferences[_drawingReferences.Count - 1].DrawingSheetsCount = _drawing.Sheets.Count.ToString();
					}
					catch (Exception ex)
					{
						TORDARIX_Utility.Log("GetSheetCount Error: " + ex.ToString());
						bSheetDataFailed = true;
					}
					// Any failed step removes the last list entry, so a stored pair always carries
					// all three sheet values.
					if (bSheetDataFailed)
					{
						TORDARIX_Utility.Log("Err - Remove last item");
						_drawingReferences.RemoveAt(_drawingReferences.Count - 1);
					}
					TORDARIX_Utility.Log("drawingReferencesCount: " + _drawingReferences.Count.ToString());
					// On the folder tab a fresh list item is built for the drawing path and
					// replaces the one passed in.
					if (SelectedTab == tabFolder)
					{
						TORDARIX_Utility.Log("Folder oriented...");
						argListViewItem = new ListViewItem(argFilePath);
						// bAddFolderListItem is set to false above and never changes, so the folder
						// list item is built but never filled or added.
						if (bAddFolderListItem)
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
				// Any other exception is logged and reported as false, with the tag cleared as in
				// the other failure paths.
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
		/// Marks every node in the assembly tree by whether a drawing was recorded for its model.
		/// All UI access goes through Invoke, so this can run off the UI thread. _currentNodeIndex
		/// counts processed nodes and drives the progress bar.
		/// </summary>
		private void CompareReferences()
		{
			TreeNode node = null;
			try
			{
				TORDARIX_Utility.Log("Compare References - IN");
				// The root is node 0. It is handled here, and ForAllNodes then covers its
				// descendants.
				_currentNodeIndex = 0;
				Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), new object[] { tspProgressBar1, ProgressBarStyle.Blocks });
				Invoke(new DelegateProgressBarVisible(ProgressBarVisible), new object[] { tspProgressBar1, true });
				Invoke(new DelegateSetProgressBarMaximum(SetProgressBarMaximum), new object[] { tspProgressBar1, _nodesCount });
				Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel3, _tspLabel31 });
				Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel3, _tspLabel32 + " " + _currentNodeIndex.ToString() + " " + _tspLabel34 + " " + _nodesCount.ToString() });
				_currentFileAndReference = (FileAndReference)Invoke(new DelegateGetNodeTag(GetNodeTag), new object[] { _currentNodeIndex });
				Invoke(new DelegateSetNodeTag(SetNodeTag), new object[] { _currentNodeIndex, _currentFileAndReference });
				// Swaps the root's tag for the first recorded reference with the same model path,
				// or null when none exists.
				_currentFileAndReference = CheckCurrentNode(_currentFileAndReference.InventorFile);
				node = (TreeNode)Invoke(new DelegateGetTreeViewNode(GetTreeViewNode), new object[] { _currentNodeIndex });
				if (_currentFileAndReference == null)
				{
					// A root without any recorded drawing gets its image changed through
					// ChangeNodeImageIndex.
					Invoke(new DelegateChangeNodeImageIndex(ChangeNodeImageIndex), new object[] { node });
				}
				Invoke(new DelegateSetNodeTag(SetNodeTag), new object[] { _currentNodeIndex, _currentFileAndReference });
				_currentNodeIndex++;
				Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, _currentNodeIndex });
				ForAllNodes(node.Nodes);
				Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel3, "" });
			}
			catch (Exception ex)
			{
				TORDARIX_Utility.Log("Compare References: " + ex.ToString());
			}
			finally
			{
				// Runs even after an exception: the tree update is released, the progress bar is
				// hidden and the abort button is hidden.
				Invoke(new DelegateTreeViewUpdate(TreeViewUpdate), new object[] { trvAssembly, false });
				Invoke(new DelegateSetLabelTextAligment(SetLabelTextAligment), new object[] { tspLabel1, false });
				Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel1, _tspLabel13 });
				Invoke(new DelegateProgressBarVisible(ProgressBarVisible), new object[] { tspProgressBar1, false });
				Invoke(new DelegateCheckAllNodes2(CheckAllNodes2), new object[] { trvAssembly });
				// On the project tab an empty drawings list shows the no-drawing dialog for an
				// assembly search.
				if (SelectedTab == tabProject && lvwDrawings.Items.Count == 0)
				{
					Invoke(new MethodInvoker(() => ShowNoDrawingFoundDialog(SearchTypeEnum.AssemblySearch, this)));
				}
				Invoke(new MethodInvoker(() => cmdAbortSearch.Visible = false));
				TORDARIX_Utility.Log("Compare References - OUT");
			}
		}

		/// <summary>
		/// Pre-order walk: each node is retagged and counted before its children. With a root and
		/// two children, the progress value goes 1, 2, 3.
		/// </summary>
		private void ForAllNodes(TreeNodeCollection oNodes)
		{
			try
			{
				foreach (TreeNode treeNode in oNodes)
				{
					Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel3, _nodesCount.ToString() + ": " + _currentNodeIndex.ToString() });
					_currentFileAndReference = (FileAndReference)treeNode.Tag;
					// A node whose tag is null makes this line throw. The empty catch then ends
					// the walk of this collection only, and the caller's loop goes on with its
					// next sibling.
					_currentFileAndReference = CheckCurrentNode(_currentFileAndReference.InventorFile);
					treeNode.Tag = _currentFileAndReference;
					if (_currentFileAndReference == null)
					{
						Invoke(new DelegateChangeNodeImageIndex(ChangeNodeImageIndex), new object[] { treeNode });
					}
					// The counter is shared with CompareReferences and feeds the progress bar.
					_currentNodeIndex++;
					Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, _currentNodeIndex });
					ForAllNodes(treeNode.Nodes);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the first entry whose model path equals argFile exactly (ordinal and
		/// case-sensitive), or null when there is none. The search is linear over
		/// _drawingReferences.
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
		/// Gathers every entry with the same model path, skipping those FileAndReferenceComparer
		/// sees as already present. Returns an empty list on no match and null on an exception.
		/// </summary>
		private List<FileAndReference> GetAllReferencesForCurrentNode(string argFile)
		{
			List<FileAndReference> result;
			try
			{
				List<FileAndReference> list = new List<FileAndReference>();
				foreach (FileAndReference fileAndReference in _drawingReferences)
				{
					if (fileAndReference.InventorFile == argFile && !list.Contains(fileAndReference, new FileAndReferenceComparer()))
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
		/// Reads sTarget + "Report.xml". If it cannot be read, the freshly created report is used
		/// instead. Returns false as soon as one file is marked unsuccessful, and true when none
		/// is, including an empty file list.
		/// </summary>
		private bool CheckSuccess(string sTarget)
		{
			object obj = null;
			_reportClass = new FX64JobReport();
			if (GetObjectFromXML(sTarget + "Report.xml", out obj, _reportClass.GetType())) _reportClass = (FX64JobReport)obj;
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
		/// Visits every node, but only checked nodes are queried and counted on the progress bar.
		/// Unchecked nodes are still descended into, so their checked children are handled.
		/// </summary>
		private void IterateNodes(TreeNodeCollection argNodes)
		{
			try
			{
				foreach (TreeNode node in argNodes)
				{
					NodeImageSwitch nodeState = new NodeImageSwitch();
					nodeState.oNode = node;
					if (nodeState.oNode.Checked)
					{
						TORDARIX_Utility.Log("IterateNodes - Node: " + nodeState.oNode.Tag.ToString());
						Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel1, _tspLabel1 + " " + nodeState.oNode.Text });
						Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, tspProgressBar1.Value + 1 });
						// A checked node's tag must be a Vault File. A wrong type throws, and the
						// empty catch then stops this level of the walk.
						if (!GetFileDrawingsDLL((Autodesk.Connectivity.WebServices.File)nodeState.oNode.Tag))
						{
							// Image indices are paired: an even index marks a node with
							// drawings and an odd one (the "_Trans" image) a node without.
							// The icon is switched only when it disagrees with the result.
							if (nodeState.oNode.ImageIndex % 2 == 0)
							{
								// BeginInvoke queues the icon change without waiting, so the walk
								// goes on before the image is updated.
								BeginInvoke(new MethodInvoker(nodeState.ShowNoDrawingsImage));
							}
						}
						else
						{
							if (nodeState.oNode.ImageIndex % 2 != 0)
							{
								BeginInvoke(new MethodInvoker(nodeState.ShowDrawingsImage));
							}
						}
					}
					IterateNodes(nodeState.oNode.Nodes);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns true when at least one drawing that depends on argFile passes the name filter,
		/// even if it was already listed. A null file, no associations or any exception leaves the
		/// result as false or as it was up to that point.
		/// </summary>
		private bool GetFileDrawingsDLL(Autodesk.Connectivity.WebServices.File argFile)
		{
			bool result = false;
			if (argFile != null)
			{
				try
				{
					// Asks Vault for the latest associations of this one master id. Only entry 0
					// of the result is read.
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
						foreach (FileAssoc fileAssoc in fileAssocs)
						{
							if (fileAssoc != null)
							{
								// IDW drawings always qualify. DWG drawings qualify only when
								// bSearchDWG is set.
								string drawingExtension = bSearchDWG ? "dwg" : "idw";
								// Only associations whose child is argFile count, so the parent is
								// a drawing that uses this file.
								if (fileAssoc != null && fileAssoc.CldFile.MasterId == argFile.MasterId && (fileAssoc.ParFile.Name.ToLower().EndsWith("idw") || fileAssoc.ParFile.Name.ToLower().EndsWith(drawingExtension)))
								{
									Autodesk.Connectivity.WebServices.File latestFileByMasterId = Vault.con.WebServiceManager.DocumentService.GetLatestFileByMasterId(fileAssoc.ParFile.MasterId);
									// Drawings matched by the ignore list are neither listed nor
									// counted toward the result.
									if (!ApplyNameFilter(fileAssoc.ParFile.Name))
									{
										// Checks the list by name so the same drawing, reached
										// from several nodes, is added once.
										if (!(bool)Invoke(new DelegateListViewItemExists(ListViewItemExists), new object[] { fileAssoc.ParFile.Name, lvwDrawings }))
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
											// A locked file shows its check-in date in green. A
											// checked-out file shows its creation date in bold
											// blue. When both apply, both column pairs are added
											// and the blue color is set last.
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
											listViewItem.Tag = new VaultFile(argFile.Id, fileAssoc.ParFile.Id, fileAssoc.ParFile.FolderId, 1);
											Invoke(new DelegateAddItemsToListView(AddItemsToListView), new object[] { listViewItem, lvwDrawings });
										}
										result = true;
									}
								}
							}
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
		/// Reads Config\ignorelist.txt next to the running assembly. It reloads only when nothing
		/// is cached yet or the file was written after the last read; otherwise the cached list is
		/// returned. If the file is missing, the old list is returned, which can be null.
		/// </summary>
		public List<string> NameFilter
		{
			get
			{
				string ignoreListPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Config\\ignorelist.txt";
				if (File.Exists(ignoreListPath))
				{
					if (nameFilter == null || new FileInfo(ignoreListPath).LastWriteTime.Ticks > lastread)
					{
						string[] lines = File.ReadAllLines(ignoreListPath);
						lastread = DateTime.Now.Ticks;
						if (lines.Length > 0)
						{
							nameFilter = new List<string>();
							foreach (string line in lines)
							{
								// Blank lines are skipped. Kept lines are stored untrimmed, so
								// surrounding spaces take part in matching.
								if (line.Trim() != "")
								{
									nameFilter.Add(line);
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
		/// Matches the name without its extension, case-sensitively, and returns true on the first
		/// matching pattern. Every asterisk is removed before comparing.
		/// </summary>
		private bool ApplyNameFilter(string name)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(name);
			if (NameFilter != null && NameFilter.Count > 0)
			{
				foreach (string pattern in NameFilter)
				{
					// *x* means contains, *x means ends with, and x* means starts with; any other
					// pattern must equal the name. Example: Frame_old.idw becomes Frame_old, and
					// *_old matches it through EndsWith. A lone * matches every name.
					if (pattern.StartsWith("*") && pattern.EndsWith("*"))
					{
						if (fileNameWithoutExtension.Contains(pattern.Replace("*", "")))
						{
							return true;
						}
					}
					else if (pattern.StartsWith("*"))
					{
						if (fileNameWithoutExtension.EndsWith(pattern.Replace("*", "")))
						{
							return true;
						}
					}
					else if (pattern.EndsWith("*"))
					{
						if (fileNameWithoutExtension.StartsWith(pattern.Replace("*", "")))
						{
							return true;
						}
					}
					else if (fileNameWithoutExtension.Equals(pattern))
					{
						return true;
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Tests write access by creating and deleting a probe file in the folder. A missing folder
		/// or any I/O error gives false.
		/// </summary>
		private bool readAndWritePermissionInFolder(string FolderPath)
		{
			bool result = false;
			if (Directory.Exists(FolderPath))
			{
				try
				{
					FileStream fileStream = File.Create(FolderPath + "\\FX64TestPermissionsFile.txt");
					fileStream.Close();
					if (File.Exists(FolderPath + "\\FX64TestPermissionsFile.txt"))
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
		/// Shows every server as Down and deletes the status message file. A server row changes
		/// again only when readMessageFile handles a newly created file.
		/// </summary>
		private void SendHeartBeat()
		{
			foreach (ListViewItem serverItem in lvwServer.Items)
			{
				serverItem.SubItems[1].Text = "Down";
			}
			string path = Path.Combine(_serverExchangeFolder, "Status\\MessageFile.txt");
			File.Delete(path);
		}

		private void fswStatusMessageWatcher_Created(object sender, FileSystemEventArgs e)
		{
			Console.WriteLine("MessageFileCreatedEvent");
			// The half-second wait gives whoever created the file time to finish writing before it
			// is read.
			Thread.Sleep(500);
			readMessageFile(e.FullPath);
		}

		private GetDrawingsFinished _getDrawingsFinished;
	}
}
