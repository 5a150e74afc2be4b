/*
 * Collects Inventor drawing files (.idw, plus .dwg when the settings allow it) for the main form
 * and fills the drawing list view. GetDrawingFiles reads the converter settings, then picks a
 * source by the selected tab. On the project tab it uses either the folders of the files in the
 * assembly tree or the active design project's paths; on the folder tab it uses _searchPath; on
 * the list tab it reads a text file of paths. It then walks the collected paths to build
 * _drawingReferences or list view items. Every control update goes through Invoke, and when the
 * walk completes it raises getDrawingsFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Inventor;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault;
using Microsoft.Win32;
using Microsoft.VisualBasic;

using PeldaRixConfiguration;
using PeldaRixDll;
using TORDARIX_Explorer;

using Path = System.IO.Path;
using File = System.IO.File;
using ThreadState = System.Threading.ThreadState;

namespace PeldaRix
{
	public partial class frmMain : Form
	{
		#region public members

		/// <summary>
		/// Custom add accessor: combines the delegate into _getDrawingsFinished with a
		/// compare-exchange loop, so concurrent subscribers never lose each other's handlers. The
		/// loop retries whenever _getDrawingsFinished changed between the read and the swap.
		/// </summary>
		public event GetDrawingsFinished getDrawingsFinished
		{
			add
			{
				GetDrawingsFinished gdf = _getDrawingsFinished;
				GetDrawingsFinished comparand;
				do
				{
					comparand = gdf;
					GetDrawingsFinished handlers = (GetDrawingsFinished)Delegate.Combine(comparand, value);
					gdf = Interlocked.CompareExchange<GetDrawingsFinished>(ref _getDrawingsFinished, handlers, comparand);
				}
				while (gdf != comparand);
			}
			// Same lock-free retry as add, using Delegate.Remove. Removing a handler that was
			// never added leaves _getDrawingsFinished unchanged.
			remove
			{
				GetDrawingsFinished gdf = _getDrawingsFinished;
				GetDrawingsFinished comparand;
				do
				{
					comparand = gdf;
					GetDrawingsFinished handlers = (GetDrawingsFinished)Delegate.Remove(comparand, value);
					gdf = Interlocked.CompareExchange<GetDrawingsFinished>(ref _getDrawingsFinished, handlers, comparand);
				}
				while (gdf != comparand);
			}
		}

		/// <summary>
		/// Calls the combined delegate directly. GetDrawingFiles wraps this call in an empty catch,
		/// so an exception from a handler, or from having no subscriber, cannot stop the UI reset
		/// in its finally block.
		/// </summary>
		protected virtual void OnGetDrawingsFinished()
		{
			_getDrawingsFinished.Invoke();
		}

		#endregion

		#region GetDrawingFiles

		//this thread get the drawingfiles
		private void GetDrawingFiles()
		{

			try
			{
				TORDARIX_Utility.Log("GetDrawingFiles - IN");
				// Reset the progress bar
				Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), new object[] { tspProgressBar1, ProgressBarStyle.Marquee });
				// The list view update started here with true is ended by the matching false call
				// in the finally block, so the list is released however the search ends.
				Invoke(new DelegateProgressBarVisible(ProgressBarVisible), new object[] { tspProgressBar1, true });
				Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel1, _tspLabel22 });
				Invoke(new DelegateListViewUpdate(ListViewUpdate), new object[] { lvwDrawings, true });

				// A project file path is reduced to its folder before any search, e.g.
				// "C:\Proj\A.IPJ" becomes "C:\Proj"; ToLower makes the extension test
				// case-insensitive.
				if (_searchPath.ToLower().EndsWith(".ipj")) _searchPath = Path.GetDirectoryName(_searchPath);
				TORDARIX_Utility.Log("_searchPath: " + _searchPath);

				// Settings are read again from the XML file next to the assembly on every search,
				// so edits to the file apply to the next run without restarting.
				_converterSettings = FX64Serialization.readXML<FX64AutoConverterSettings>(System.IO.Path.GetDirectoryName(_assembly.Location) + @"\PeldaRixConfiguration.xml");
				ReadExtraInfo = _converterSettings.ReadExtraInfo;
				bSearchDWG = _converterSettings.ReadDWG;

				// The previous results are kept only when the list tab is active, append is on and
				// the list already has entries; every other case starts with an empty list.
				if (!(SelectedTab == tabList && bFileListAppend && _drawingFiles != null && _drawingFiles.Count > 0))
				{
					_drawingFiles = new List<string>();
				}

				if (SelectedTab == tabProject)
				{
					bFastSearch = _converterSettings.FastSearch;
					bSearchComponentPaths = _converterSettings.AllComponentPaths;
					bFileNameEqual = _converterSettings.EqualName;
					bSearchOnlyTopLevel = _converterSettings.TopLevel;

					if (bFastSearch)
					{
						// verwendet nur die angezeigten Dateien
						TORDARIX_Utility.Log("bFastSearch");
						sComponentsPaths.Clear();

						TORDARIX_Utility.Log("myFileAndReference zuweisung (vorher)");
						// Assumes the tree has a root node whose Tag is a FileAndReference; an
						// empty tree throws here, which the outer catch logs before the finally
						// block resets the UI.
						myFileAndReference = (FileAndReference)trvAssembly.Nodes[0].Tag;
						string _path = Path.GetDirectoryName(myFileAndReference.InventorFile);
						TORDARIX_Utility.Log("myFileAndReference zuweisung (nachher)");

						// sComponentsPaths was cleared above, so it starts with just the root file
						// before the child nodes are passed to GetSubNodesPaths.
						sComponentsPaths.Add(myFileAndReference.InventorFile);
						TORDARIX_Utility.Log("TreeViewNode: " + myFileAndReference.InventorFile);
						GetSubNodesPaths(trvAssembly.Nodes[0].Nodes);

						List<string> searchPaths = new List<string>();
						searchPaths.Add(_path);

						// Without this option only the root file's folder is searched; with it
						// each distinct folder of the files in sComponentsPaths is added once,
						// after the root's folder.
						if (bSearchComponentPaths)
						{
							foreach (string path in sComponentsPaths)
							{
								_path = Path.GetDirectoryName(path);
								if (!searchPaths.Contains(_path))
								{
									searchPaths.Add(_path);
								}
							}
						}

						// Drops whole folders that match the ignore list before scanning; the same
						// helper filters the file list below, because it accepts any IList.
						SyncWithIgnoreList(searchPaths, _converterSettings.SearchIgnoreList);

						foreach (string path in searchPaths)
						{
							TORDARIX_Utility.Log("dir: " + path);

							ArrayList sTempDrawingFiles;
							// The top-level setting only affects the fast search; the project-path
							// branch below always recurses.
							if (bSearchOnlyTopLevel)
							{
								if (bSearchDWG)
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw;*.dwg", SearchOption.TopDirectoryOnly);
								else
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw", SearchOption.TopDirectoryOnly);
							}
							else
							{
								if (bSearchDWG)
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw;*.dwg", SearchOption.AllDirectories);
								else
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw", SearchOption.AllDirectories);
							}
							TORDARIX_Utility.Log("sTempDrawingFiles.Count: " + sTempDrawingFiles.Count);

							SyncWithIgnoreList(sTempDrawingFiles, _converterSettings.SearchIgnoreList);

							foreach (string dr in sTempDrawingFiles)
							{
								// With equal-name matching a drawing is kept only if its base name
								// equals the base name of some tree file, e.g. "Bracket.idw"
								// matches "C:\Parts\Bracket.ipt"; Equals here is case-sensitive.
								if (bFileNameEqual)
								{
									foreach (string sComponentsPath in sComponentsPaths)
									{
										if (Path.GetFileNameWithoutExtension(dr).Equals(Path.GetFileNameWithoutExtension(sComponentsPath)))
										{
											// The Contains check stops duplicates when several
											// tree files share a name or when recursive scans of
											// nested folders return the same drawing twice.
											if (!_drawingFiles.Contains(dr)) _drawingFiles.Add(dr);
										}
									}
								}
								else
								{
									if (!_drawingFiles.Contains(dr)) _drawingFiles.Add(dr);
								}
							}

						}
					}
					else
					{
						//näher dran: verwendet Ordner der IPJ
						TORDARIX_Utility.Log("Fastsearch.Checked = false");
						// If anything in the project-path scan throws, the catch below scans
						// _searchPath recursively instead; drawings already added before the
						// exception stay in the list.
						try
						{
							foreach (string path in GetSearchPathsFromProject())
							{
								ArrayList sTempDrawingFiles;

								if (bSearchDWG)
								{
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw;*.dwg", SearchOption.AllDirectories);
								}
								else
								{
									sTempDrawingFiles = FX64GetFiles.GetMultiFiles(path, "*.idw", SearchOption.AllDirectories);
								}
								SyncWithIgnoreList(sTempDrawingFiles, _converterSettings.SearchIgnoreList);

								foreach (string dr in sTempDrawingFiles)
								{
									if (!_drawingFiles.Contains(dr))
									{
										_drawingFiles.Add(dr);
									}
								}
							}
						}
						catch (Exception e)
						{
							// verwende Ordner des Projekts 
							TORDARIX_Utility.Log(e.ToString());
							ArrayList sTempDrawingFiles;
							if (bSearchDWG)
							{
								sTempDrawingFiles = FX64GetFiles.GetMultiFiles(_searchPath, "*.idw;*.dwg", SearchOption.AllDirectories);
							}
							else
							{
								sTempDrawingFiles = FX64GetFiles.GetMultiFiles(_searchPath, "*.idw", SearchOption.AllDirectories);
							}
							foreach (string dr in sTempDrawingFiles)
							{
								if (!_drawingFiles.Contains(dr))
								{
									_drawingFiles.Add(dr);
								}
							}
						}
					}
				}
				else if (SelectedTab == tabFolder)
				{
					// The recurse checkbox chooses between a top-level and a full subfolder scan.
					// Files in ignored folders are filtered one at a time with
					// PathContainsIgnoredFolder.
					SearchOption option = (chkRecurse_Folder.Checked) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
					ArrayList sTempDrawingFiles;
					if (bSearchDWG)
					{
						sTempDrawingFiles = FX64GetFiles.GetMultiFiles(_searchPath, "*.idw;*.dwg", option);
					}
					else
					{
						sTempDrawingFiles = FX64GetFiles.GetMultiFiles(_searchPath, "*.idw", option);
					}
					foreach (string dr in sTempDrawingFiles)
					{
						if (!TORDARIX_Utility.PathContainsIgnoredFolder(dr, _converterSettings.SearchIgnoreList))
						{
							_drawingFiles.Add(dr);
						}
					}

				}
				else if (SelectedTab == tabList)
				{
					// Each line is trimmed and treated as one drawing path. The finally block
					// closes the reader even if reading or validation throws.
					StreamReader sr = new StreamReader(_fileListPath);
					string line;
					string linedrawing = String.Empty;
					List<string> invalidDrawings = new List<string>();
					try
					{
						while ((line = sr.ReadLine()) != null)
						{
							line = line.Trim();

							// When chkUnsortiert is checked, a line is processed even if the list
							// already contains it. Otherwise lines already present are skipped.
							if (chkUnsortiert.Checked || !_drawingFiles.Contains(line))
							{
								// The extension test has no dot and ignores case, so "a.IDW" and
								// "a.dwg" pass. Lines that are missing files or have other
								// extensions go straight to the invalid list.
								if (File.Exists(line)
									&& (line.ToLower().EndsWith("idw")
									|| line.ToLower().EndsWith("dwg"))) //file exists
								{
									// Accepted paths are converted by GetUNCPath and then passed
									// to validateInventorDrawing. A drawing that fails validation
									// is reported under its converted path, not the raw line.
									linedrawing = _fx64Path.GetUNCPath(line);
									if (validateInventorDrawing(linedrawing, _converterSettings))
									{
										_drawingFiles.Add(linedrawing);
									}
									else
									{
										invalidDrawings.Add(linedrawing);
									}
								}
								else
								{
									invalidDrawings.Add(line);
								}
							}
						}
					}
					finally
					{
						sr.Close();
					}
					// The dialog is built on this thread but shown through Invoke on the form's
					// thread. Invoke waits for ShowDialog to return, so the search pauses until
					// the user closes it, and only then is it disposed.
					if (invalidDrawings.Count > 0)
					{
						frmInvalidDrawings fileListWarningDlg = new frmInvalidDrawings(_myLanguage.GetString("msgInvalidFiles"), "OK", "", _myLanguage.GetString("tabPageFiles"), invalidDrawings);
						fileListWarningDlg.ShowInTaskbar = true;
						this.Invoke(new Action(() =>
						{
							fileListWarningDlg.ShowDialog();
						}));
						fileListWarningDlg.Dispose();
					}
				}
				
				// i drives the progress bar, whose maximum is the number of collected paths.
				// Skipped and failing files do not advance it, which is why the finally block sets
				// the bar to its maximum.
				int i = 0;
				Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), new object[] { tspProgressBar1, ProgressBarStyle.Blocks });
				Invoke(new DelegateSetProgressBarMaximum(SetProgressBarMaximum), new object[] { tspProgressBar1, _drawingFiles.Count });
				// Cleared so that the last-entry comparison below can only see references produced
				// during this run.
				this._drawingReferences.Clear();

				List<FileAndReference> treeNodePaths = null;
				if (SelectedTab == tabProject)
				{
					// Flattened once before the loop, so each GetFileAndReference call in the
					// project tab gets the whole tree as a list instead of walking it again.
					treeNodePaths = GetAllTreeNodePaths(trvAssembly);
				}

				foreach (string drw in _drawingFiles)
				{
					try
					{
						TORDARIX_Utility.Log("DrawingFile: " + drw);

						// A drawing rejected by the name filter is skipped without a progress step
						// or list item.
						if (ApplyNameFilter(drw))
						{
							continue;
						}
						// On the project tab no list item is built here; GetFileAndReference
						// receives null for the item and the flattened tree paths.
						if (SelectedTab == tabProject)
						{
							Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, i });
							Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel2, (_tspLabel23 + " " + Path.GetFileName(drw)) });
							i++;

							GetFileAndReference(drw, null, treeNodePaths);
						}

						if (SelectedTab == tabFolder || SelectedTab == tabList)
						{

							if (ReadExtraInfo)
							{
								ListViewItem newItem = new ListViewItem(drw);
								// A drawing counts as read only if the last entry in
								// _drawingReferences now has this drawing as its FileReference. A
								// stale entry left by an earlier drawing will not match, so that
								// drawing falls to the blank branch.
								GetFileAndReference(drw, newItem, null);

								if (_drawingReferences.Count > 0)
								{
									if (_drawingReferences[_drawingReferences.Count - 1].FileReference == drw)
									{
										// Sheet count, format and orientation fill the three extra
										// columns, and the Tag holds the entry's InventorFile.
										// Image index 6 marks .idw and 8 marks .dwg.
										newItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetsCount);
										newItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetFormat);
										newItem.SubItems.Add(_drawingReferences[_drawingReferences.Count - 1].DrawingSheetOrientation);
										newItem.Tag = _drawingReferences[_drawingReferences.Count - 1].InventorFile;
										if (newItem.Text.ToLower().EndsWith(".idw")) newItem.ImageIndex = 6;
										else if (newItem.Text.ToLower().EndsWith(".dwg")) newItem.ImageIndex = 8;
									}
									else
									{
										// Three empty subitems keep the column count the same as
										// for read drawings, and a null Tag marks that no
										// reference was found.
										newItem.SubItems.Add("");
										newItem.SubItems.Add("");
										newItem.SubItems.Add("");

										if (newItem.Text.ToLower().EndsWith(".idw")) newItem.ImageIndex = 6;
										else if (newItem.Text.ToLower().EndsWith(".dwg")) newItem.ImageIndex = 8;
										newItem.Tag = null;
									}
								}
								else
								{
									newItem.SubItems.Add("");
									newItem.SubItems.Add("");
									newItem.SubItems.Add("");

									if (newItem.Text.ToLower().EndsWith(".idw")) newItem.ImageIndex = 6;
									else if (newItem.Text.ToLower().EndsWith(".dwg")) newItem.ImageIndex = 8;
									newItem.Tag = null;
								}

								Invoke(new DelegateAddItemsToListView(AddItemsToListView), new object[] { newItem, lvwDrawings });
								Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, i });
								Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel2, (_tspLabel23 + " " + Path.GetFileName(drw)) });
								i++;
							}
							else
							{
								// Without extra info every item gets the same three blank columns
								// and a null Tag, so both branches produce rows of the same shape.
								ListViewItem newItem = new ListViewItem(drw);

								newItem.SubItems.Add("");
								newItem.SubItems.Add("");
								newItem.SubItems.Add("");

								if (newItem.Text.ToLower().EndsWith(".idw")) newItem.ImageIndex = 6;
								else if (newItem.Text.ToLower().EndsWith(".dwg")) newItem.ImageIndex = 8;

								newItem.Tag = null;

								Invoke(new DelegateAddItemsToListView(AddItemsToListView), new object[] { newItem, lvwDrawings });
								
								Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, i });
								Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel2, (_tspLabel23 + " " + Path.GetFileName(drw)) });
								i++;
							}
						}
					}
					catch (Exception e)
					{
						// A failure on one drawing is logged and the loop moves on to the next
						// path.
						TORDARIX_Utility.Log("Add ListViewItem: \r\r" + e.ToString());
					}
				}

				try
				{
					// Raised only when the whole walk finished without an exception reaching the
					// outer catch.
					OnGetDrawingsFinished();
				}
				catch { }
			}
			catch (Exception e)
			{
				TORDARIX_Utility.Log("GetDrawingFiles1: " + e.ToString());
			}
			finally
			{
				try
				{
					// Runs on success and on failure alike: ends the list update, fills and hides
					// the progress bar and clears the second status label.
					Invoke(new DelegateListViewUpdate(ListViewUpdate), new object[] { lvwDrawings, false });
					Invoke(new DelegateSetProgressBarStyle(SetProgressBarStyle), new object[] { tspProgressBar1, ProgressBarStyle.Blocks });
					Invoke(new DelegateSetProgressBarValue(SetProgressBarValue), new object[] { tspProgressBar1, tspProgressBar1.Maximum });
					Invoke(new DelegateProgressBarVisible(ProgressBarVisible), new object[] { tspProgressBar1, false });
					Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel2, "" });

					TORDARIX_Utility.Log("GetDrawingFiles - OUT");

					// With no assembly loaded, the first label goes back to its idle text and
					// alignment and the abort button is switched off.
					if (_assemblyFile == "")
					{
						Invoke(new DelegateSetLabelTextAligment(SetLabelTextAligment), new object[] { tspLabel1, false });
						Invoke(new DelegateSetStatusLabelText(SetStatusLabelText), new object[] { tspLabel1, _tspLabel13 });
						Invoke(new DelegateProgressBarVisible(ProgressBarVisible), new object[] { tspProgressBar1, false });
						Invoke(new DelegateSwitchButton(SwitchButton), new object[] { cmdAbortSearch, false});
					}
				}
				catch (Exception e)
				{
					TORDARIX_Utility.Log("GetDrawingFiles2: " + e.ToString());
				}

				// An empty folder search is handled by thread state. If tGetDrawingFiles is alive
				// and not aborting, or is null or finished, the no-drawing dialog is shown. If an
				// abort is requested or done, a language-specific interrupted message is shown and
				// the thread reference is cleared.
				if (SelectedTab == tabFolder && lvwDrawings.Items.Count == 0)
				{
					if (tGetDrawingFiles != null && tGetDrawingFiles.IsAlive) // Search canceld with button
					{
						if (tGetDrawingFiles.ThreadState != ThreadState.AbortRequested &&
						   tGetDrawingFiles.ThreadState != ThreadState.Aborted)
						{
							this.Invoke(new System.Windows.Forms.MethodInvoker(() => ShowNoDrawingFoundDialog(SearchTypeEnum.DirectorySearch, this)));
						}
						else // search canceled with close Dialog
						{
							if (TORDARIX_Utility.Language == "Deutsch")
							{
								this.Invoke(new System.Windows.Forms.MethodInvoker(() => tspLabel1.Text = "Suche abgebrochen"));
							}
							else
							{
								this.Invoke(new System.Windows.Forms.MethodInvoker(() => tspLabel1.Text = "search interrupted"));
							}
							tGetDrawingFiles = null;
						}
					}
					else
					{
						this.Invoke(new System.Windows.Forms.MethodInvoker(() => ShowNoDrawingFoundDialog(SearchTypeEnum.DirectorySearch, this)));
					}
				}
				// The abort button is hidden after every search, whatever the tab or outcome.
				this.Invoke(new System.Windows.Forms.MethodInvoker(() => cmdAbortSearch.Visible = false));
			}
		}

		/// <summary>
		/// Builds the list in a fixed order: project folder, workspace, workgroup paths, content
		/// center, library paths, then frequently used paths. Paths starting with "." are resolved
		/// against the project folder, e.g. ".\Work" with project file "C:\Proj\A.ipj" gives
		/// "C:\Proj\Work". Duplicates are not removed here, because the caller's Contains check
		/// drops repeated drawings. Any exception here sends the caller to its _searchPath
		/// fallback.
		/// </summary>
		private IEnumerable<string> GetSearchPathsFromProject()
		{
			List<string> pathList = new List<string>();

			string projectRoot = System.IO.Path.GetDirectoryName(_apprentice.DesignProjectManager.ActiveDesignProject.FullFileName);
			pathList.Add(projectRoot);
			if (_apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath != "")
			{
				if (_apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath.StartsWith("."))
				{
					pathList.Add(Path.GetFullPath(Path.Combine(projectRoot, _apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath)));
				}
				else
				{
					pathList.Add(_apprentice.DesignProjectManager.ActiveDesignProject.WorkspacePath);
				}
			}
			if (_apprentice.DesignProjectManager.ActiveDesignProject.WorkgroupPaths.Count > 0)
			{
				foreach (ProjectPath prpath in _apprentice.DesignProjectManager.ActiveDesignProject.WorkgroupPaths)
				{
					if (prpath.Path.StartsWith("."))
					{
						pathList.Add(Path.GetFullPath(Path.Combine(projectRoot, prpath.Path)));
					}
					else
					{
						pathList.Add(prpath.Path);
					}
				}
			}
			if (_apprentice.DesignProjectManager.ActiveDesignProject.LibraryPaths.Count > 0 || _apprentice.DesignProjectManager.ActiveDesignProject.ContentCenterPath != "")
			{
				if (_apprentice.DesignProjectManager.ActiveDesignProject.ContentCenterPath.StartsWith("."))
				{
					pathList.Add(Path.GetFullPath(Path.Combine(projectRoot, _apprentice.DesignProjectManager.ActiveDesignProject.ContentCenterPath)));
				}
				else
				{
					pathList.Add(_apprentice.DesignProjectManager.ActiveDesignProject.ContentCenterPath);
				}
				foreach (ProjectPath prpath in _apprentice.DesignProjectManager.ActiveDesignProject.LibraryPaths)
				{
					if (prpath.Path.StartsWith("."))
					{
						pathList.Add(Path.GetFullPath(Path.Combine(projectRoot, prpath.Path)));
					}
					else
					{
						pathList.Add(prpath.Path);
					}
				}
			}
			if (_apprentice.DesignProjectManager.ActiveDesignProject.FrequentlyUsedPaths.Count > 0)
			{
				foreach (ProjectPath prpath in _apprentice.DesignProjectManager.ActiveDesignProject.FrequentlyUsedPaths)
				{
					if (prpath.Path.StartsWith("."))
					{
						pathList.Add(Path.GetFullPath(Path.Combine(projectRoot, prpath.Path)));
					}
					else
					{
						pathList.Add(prpath.Path);
					}
				}
			}

			return pathList;
		}

		/// <summary>
		/// Removes in place every entry whose path lies in an ignored folder. It walks backwards so
		/// that RemoveAt never shifts an entry not yet checked: with five items, removing index 3
		/// leaves indices 0 to 2 untouched.
		/// </summary>
		private static void SyncWithIgnoreList(IList sTempDrawingFiles, List<String> _ignoreList)
		{
			for (int i = sTempDrawingFiles.Count - 1; i >= 0; i--)
			{
				if (TORDARIX_Utility.PathContainsIgnoredFolder(sTempDrawingFiles[i].ToString(), _ignoreList))
				{
					sTempDrawingFiles.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Returns the Tag of every tree node in depth-first pre-order, parents before their
		/// children. Nodes whose Tag is not a FileAndReference contribute null, because of the as
		/// cast.
		/// </summary>
		private List<FileAndReference> GetAllTreeNodePaths(TreeView trvAssembly)
		{
			List<FileAndReference> result = new List<FileAndReference>();
			recurseNode(result, trvAssembly.Nodes);
			return result;
		}

		private void recurseNode(List<FileAndReference> result, TreeNodeCollection treeNodeCollection)
		{
			foreach (TreeNode treeNode in treeNodeCollection)
			{
				result.Add(treeNode.Tag as FileAndReference);
				if (treeNode.Nodes.Count > 0)
				{
					recurseNode(result, treeNode.Nodes);
				}
			}
		}

		#endregion
	}
}
