/*
 * Reads a job status message file, turns it into list view items for the server list and, when the
 * tracked job ends, moves that job's output from the server job directory to the user's target
 * folders. readMessageFile parses the message and keeps oCurrentJob, oUnfinishedJobs and
 * previousMessage up to date. On a finished or failed job it reloads the job, calls
 * CopyFilesToTarget, runs the job analysis and queues popups on the form's thread with
 * BeginInvoke. CopyFilesToTarget picks a placement for each output format and hands off to
 * CopyFolder, SaveFilesInDirectoryStructure or SaveFilesInOriginPaths, each adding placed file
 * paths to allTargetFolders. CopyFolder calls DeleteFile when an existing target must be replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using PeldaRixDll;

namespace PeldaRix
{
	public partial class frmMain : Form
	{
        /// <summary>
        /// The message is split on '%' and '|'. The text before the first of those is
        /// "name;location". Between the first '%' and the next '|' is a '*'-separated job list,
        /// with fields in each job joined by '#'. The last segment becomes the tooltip. Example:
        /// "u;Srv%J1#Proceeding#o#d#3/10|tip" gives a row "u"/"Srv" with tooltip "tip" and one job
        /// J1 at 3 of 10. Any exception from parsing or copying is logged by the outer catch, and
        /// the row is then not shown.
        /// </summary>
        private void readMessageFile( string Path )
		{
			// readLock lets only one message be handled at a time, so the shared job fields and
			// allTargetFolders are not changed by two reads at once.
			lock (this.readLock)
			{
				Console.WriteLine("readMessageFile");
				TORDARIX_Utility.Log(@"readMessageFile: " + Path);
				string sMessage = "";
				try
				{
					// Once the client is closed, messages are ignored, and a file that has
					// vanished since it was reported is skipped silently.
					if (!_clientClosed)
					{
						if (!System.IO.File.Exists(Path))
						{
							return;
						}
						List<ListViewItem> liasSubItems = new List<ListViewItem>();
						sMessage = System.IO.File.ReadAllText(Path);
						TORDARIX_Utility.Log(@"sMessage: " + sMessage);
						// A header without ';' has no index 1, so the next line throws and the
						// outer catch only logs it.
						var sUserMessage = sMessage.Split( '%', '|' )[ 0 ].Split( ';' );
						// Messages whose second header field is "Local" produce no row at all.
						if ( sUserMessage[ 1 ].Equals( "Local" ) ) return;
						ListViewItem eItem = new ListViewItem( sUserMessage[ 0 ] );
						eItem.SubItems.Add( sUserMessage[ 1 ] );
						string[] sMessageParts = sMessage.Split( '%', '|' );
						eItem.ToolTipText = sMessageParts[ sMessageParts.Length - 1 ];
						bool bShowJobViewer = false;
						// If there are any unfinished jobs, test if it's yet finished
						if ( sMessage.Contains( "%" ) )
						{
							// Only the text between the first '%' and the following '|' holds
							// jobs. An empty job section leaves the row without a Tag.
							string sTmp = sMessage.Split( '%' )[ 1 ];
							sTmp = sTmp.Split( '|' )[ 0 ];
							if ( sTmp != "" )
							{
								// An identical job message is dropped before any list or job state
								// changes, so a repeated status doesn't re-trigger the finish
								// handling below.
								if ( sMessage == previousMessage )
									return;
								previousMessage = sMessage;
								// The first entry (nJob 0) is the main job and drives oCurrentJob.
								// Later entries only become display rows.
								string[] sJobs = sTmp.Split( '*' );
								for ( int nJob = 0; nJob < sJobs.Length; nJob++ )
								{
									string sItem = sJobs[ nJob ];
									ListViewItem eSubItem = new ListViewItem( sItem.Split( '#' )[ 0 ] );
									// Every '#' field after the name becomes a sub-item. The fifth
									// field (n == 4) is the progress, read only for a job in state
									// "Proceeding".
									for ( int n = 1; n <= sItem.Split( '#' ).Length - 1; n++ )
									{
										eSubItem.SubItems.Add( sItem.Split( '#' )[ n ] );
										if ( n == 4 ) // Jobname # State # Owner # Domain # Percentage
										{
											if ( sItem.Split( '#' )[ 1 ] == "Proceeding" ) // Proceeding
											{
												BeginInvoke( new MethodInvoker( delegate
												{
													tspProgressBar1.Visible = true;
												} ) );
												// The progress field is "done/total". For example
												// "3/10" gives ["3","10"], and empty parts are
												// dropped.
												string[] split = sItem.Split( '#' )[ n ].Split( new[] { "/" }, StringSplitOptions.RemoveEmptyEntries );
												BeginInvoke( new Action( delegate
												{
													updateProgressbar( split );
												} ) );
											}
										}
									}
									eSubItem.ImageIndex = 0;
									// Rows after the first are listed as they are, with image
									// index 0 and no Tag.
									if ( nJob > 0 ) //ignore some fancy job-subjob-structure
									{
										liasSubItems.Add( eSubItem );
									}
									else
									{
										try
										{
											// A proceeding main job must be in oUnfinishedJobs
											// under the same name. If it isn't, the whole message
											// is dropped here without updating the row. An entry
											// with no '#' throws on index 1, and the empty catch
											// ignores that.
											if ( nJob == 0 && sItem.Split( '#' )[ 1 ] == "Proceeding" )
											{
												oCurrentJob = oUnfinishedJobs.FirstOrDefault( ( x ) => x.JobName == sItem.Split( '#' )[ 0 ] );
												if ( oCurrentJob == null )
													return;
											}
										}
										catch
										{
										}
										// A finished main job gets image index 5 or 6 depending on
										// CheckSuccess of its target directory. The Tag carries
										// the target directory, or null when there is no current
										// job.
										if ( sItem.Split( '#' ).Length > 1 )
										{
											if ( oCurrentJob != null )
											{
												if ( sItem.Split( '#' )[ 1 ] == "Finished" )
												{
													if ( CheckSuccess( oCurrentJob.TargetDirectory ) )
													{
														eSubItem.ImageIndex = 5;
													}
													else
													{
														eSubItem.ImageIndex = 6;
													}
												}
											}
											try
											{
												eSubItem.Tag = oCurrentJob.TargetDirectory;
											}
											catch
											{
												eSubItem.Tag = null;
											}
										}
										liasSubItems.Add( eSubItem );
										// Finish handling runs only when the main job's name
										// matches oCurrentJob. The message for a different job
										// just updates the rows.
										if ( oCurrentJob != null )
										{
											if ( sItem.Split( '#' )[ 0 ] == oCurrentJob.JobName )
											{
												switch ( sItem.Split( '#' )[ 1 ] ) // Jobstate
												{
													case "Finished":
														{
															// With autoShutDown set, an empty ForceShutdown.xml
															// is created under IncomingJobs in the exchange
															// directory read from Config\FX64.ini beside the
															// executable. Any error there is ignored.
															if ( autoShutDown )
															{
																try
																{
																	string sForceShutdownFile = System.IO.Path.Combine( TORDARIX_Utility.getConfigKey( "StatusFolder", "LocalServerExchangeDirectory", System.IO.Path.Combine( System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Config\\FX64.ini" ), "" ), "IncomingJobs\\ForceShutdown.xml" );
																	System.IO.File.Create( sForceShutdownFile ).Close();
																}
																catch
																{
																}
															}
															Console.WriteLine( "Finished" );
															TORDARIX_Utility.Log( "Job finished" );
															TORDARIX_Utility.Log( "Create Target Directory: " + oCurrentJob.TargetDirectory );
															// Order matters here. The job is removed from the
															// unfinished list and reloaded from
															// JobLogs\<name>.xml, so CopyFilesToTarget and the
															// analysis work on the reloaded settings. CopyFolder
															// may mark exported file statuses before AnalyzeJob
															// runs.
															oUnfinishedJobs.Remove( oCurrentJob );
															oCurrentJob = Job.UpdateFromJobFile( System.IO.Path.Combine( System.IO.Path.Combine( _serverExchangeFolder, "JobLogs" ), oCurrentJob.JobName + ".xml" ) );
															CopyFilesToTarget( ref allTargetFolders );
															FX64_JobAnalysis.AnalyzeJob( ref oCurrentJob );
															SetFinishedJobsToList( oCurrentJob );
															// The analysis result chooses the popup, and the
															// matching converter setting decides whether the job
															// viewer opens after the row is updated.
															switch ( oCurrentJob.JobSuccess )
															{
																case AnalysisResultEnum.FullSuccess:
																	{
																		BeginInvoke( new MethodInvoker( delegate
																		{
																			ShowPopupNotification( sMsgPopUpFileSuccess + "\r" + sMsgPopUpFolderOpen, 8000, Properties.Resources.back_success1 );
																		} ) );
																		if ( _converterSettings.AutoStartJobViewerOnSuccess )
																		{
																			bShowJobViewer = true;
																		}

																		break;
																	}
																case AnalysisResultEnum.PartialSuccess:
																	{
																		BeginInvoke( new MethodInvoker( delegate
																		{
																			ShowPopupNotification( sMsgPopUpFileWarning + "\r" + sMsgPopUpFolderOpen, 8000, Properties.Resources.back_warning1 );
																		} ) );
																		if ( _converterSettings.AutoStartJobViewerOnWarning )
																		{
																			bShowJobViewer = true;
																		}

																		break;
																	}
																case AnalysisResultEnum.Failed:
																	{
																		BeginInvoke( new MethodInvoker( delegate
																		{
																			ShowPopupNotification( sMsgPopUpFileFailed + "\r" + sMsgPopUpFolderOpen, 8000, Properties.Resources.back_error1 );
																		} ) );
																		if ( _converterSettings.AutoStartJobViewerOnError )
																		{
																			bShowJobViewer = true;
																		}

																		break;
																	}
															}

															break;
														}

													case "Failed":
														{
															TORDARIX_Utility.Log( "Job failed" );
															// allTargetFolders is cleared and the job is
															// reloaded from FailedJobs\<name>.xml instead of
															// JobLogs.
															allTargetFolders = new List<string>();
															Console.WriteLine( "Failed" );
															eSubItem.ImageIndex = 6;
															oUnfinishedJobs.Remove( oCurrentJob );
															oCurrentJob = Job.UpdateFromJobFile( System.IO.Path.Combine( System.IO.Path.Combine( _serverExchangeFolder, "FailedJobs" ), oCurrentJob.JobName + ".xml" ) );
															try
															{
																// Copying starts only if the server job folder holds
																// at least one file, searched recursively. A missing
																// folder throws, is logged, and analysis and
																// notification still follow.
																string[] fileArray = Directory.GetFiles( oCurrentJob.ServerJobDirectory + "\\" + oCurrentJob.JobName, "*", SearchOption.AllDirectories );
																if ( fileArray.Length > 0 )
																{
																	CopyFilesToTarget( ref allTargetFolders );
																}
															}
															catch ( Exception ex )
															{
																TORDARIX_Utility.Log( "CreateDirectory: " + ex );
															}
															FX64_JobAnalysis.AnalyzeJob( ref oCurrentJob );
															BeginInvoke( new MethodInvoker( delegate
															{
																ShowPopupNotification( sMsgPopUpFileFailed + "\r" + sMsgPopUpFolderOpen, 8000, Properties.Resources.back_error1 );
															} ) );
															SetFinishedJobsToList( oCurrentJob );
															if ( _converterSettings.AutoStartJobViewerOnError )
															{
																bShowJobViewer = true;
															}

															break;
														}

												}
											}
										}
									}
								}
								// A trailing '*' in the job list gives an empty last entry. That
								// row is dropped when its text is empty or a single space.
								if ( liasSubItems.Count > 0 && ( liasSubItems[ liasSubItems.Count - 1 ].Text == "" || liasSubItems[ liasSubItems.Count - 1 ].Text == " " ) )
									liasSubItems.RemoveAt( liasSubItems.Count - 1 );
								eItem.Tag = liasSubItems;
							}
						}
						// The row is passed on even when the message had no jobs. The job viewer
						// opens only after the row update.
						SetServerListViewItem( eItem );
						if ( bShowJobViewer )
							ShowJobViewer( "" );
					}

				}
				catch (Exception ex)
				{
					TORDARIX_Utility.Log(ex.ToString());
				}

			}

		}

		/// <summary>
		/// split holds the "done/total" parts of a progress field.
		/// </summary>
		private void updateProgressbar( string[] split )
		{

			// The bar shows progress only while the job page is the selected inner tab of the
			// selected main tab (project, vault, folder or list). Otherwise it is hidden.
			if ( SelectedTab == tabProject && tabctlProject.SelectedTab == tabPageJob || ( SelectedTab == tabVault && tabctlVault.SelectedTab == tabPageJob || ( SelectedTab == tabFolder && tabctlFolder.SelectedTab == tabPageJob || ( SelectedTab == tabList && tabctlFilelist.SelectedTab == tabPageJob ) ) ) )
			{
				// Maximum is set before Value so that a value up to the new total is within range.
				// "3/10" sets 10 then 3.
				tspProgressBar1.Maximum = Convert.ToInt32( split[ 1 ] );
				tspProgressBar1.Minimum = 0;
				tspProgressBar1.Value = Convert.ToInt32( split[ 0 ] );
				BeginInvoke( new MethodInvoker( delegate
				{
					tspProgressBar1.Visible = true;
				} ) );
			}
			else
			{
				tspProgressBar1.Visible = false;
			}

        }

		/// <summary>
		/// Moves oCurrentJob's output from ServerJobDirectory\JobName to the user's folders.
		/// allTargetFolders is replaced with a new list that collects each placed file path.
		/// </summary>
		private void CopyFilesToTarget( ref List<string> allTargetFolders )
		{
			string strcfg = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Config\\FX64.ini" );
			bIxsaliaCustomization = TORDARIX_Utility.getConfigKey( "Custom", "Ixsalia", strcfg, "false" ) == "true";

            allTargetFolders = new List<string>();

			try
			{
				// The recursive server file list is also what the rebuild and origin path
				// placements search. If it can't be read or is empty, nothing is copied and only a
				// log entry is made.
				string[] datiArray = new string[ 0 ];
				try
				{
					datiArray = System.IO.Directory.GetFiles( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName ), "*", System.IO.SearchOption.AllDirectories );
				}
				catch ( Exception ex1 )
				{
					TORDARIX_Utility.Log( "unable to access files on server (" + oCurrentJob.ServerJobDirectory + "\\" + oCurrentJob.JobName + "): " + ex1.ToString() );
				}

				if ( datiArray.Length > 0 )
				{

					try
					{
						// The root is DefaultConverterTarget, or the user's Documents folder when
						// that setting is empty. With useSubfolder the last segment of the old
						// TargetDirectory is kept. Example: "C:\Out\Job42" with root "D:\Conv"
						// becomes "D:\Conv\Job42".
						string sTarget;
						if ( _converterSettings.DefaultConverterTarget == "" )
						{
							sTarget = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
						}
						else
						{
							sTarget = _converterSettings.DefaultConverterTarget;
						}
						if ( useSubfolder )
						{
							var sLastdir = oCurrentJob.TargetDirectory.Split( new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries ).Last();
							oCurrentJob.TargetDirectory = sTarget + @"\" + sLastdir;
						}
						else
						{
							oCurrentJob.TargetDirectory = sTarget;
						}
						System.IO.Directory.CreateDirectory( oCurrentJob.TargetDirectory );
					}
					catch ( Exception ex1 )
					{
						TORDARIX_Utility.Log( "unable to create job target directory @ " + oCurrentJob.TargetDirectory + Environment.NewLine + @"Exception: " + ex1.ToString() );
					}

					// Every format follows the same choice. If a custom path is set, files go to
					// the drawing's own folder, to the custom path if IsValidPath accepts it, or
					// otherwise to TargetDirectory\<format>. If the default path is used, files go
					// to a rebuilt source tree or to TargetDirectory\<format>.
					if ( !oCurrentJob.DWGSettings.UseDefaultSavePath )
					{ //use DWG custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.DWGSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.DWGSettings.CreateDWGSubFolder, "DWG", ".dwg", ref allTargetFolders );
						}
						else
						{
							if ( IsValidPath( oCurrentJob.DWGSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWG" ), oCurrentJob.DWGSettings.CustomSavePath, oCurrentJob, ref allTargetFolders );
							}
							else
							{
								Log.Write( "DWG custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWG" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "DWG" ), oCurrentJob, ref allTargetFolders );
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.DWGSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, "DWG", ".dwg", ref allTargetFolders );
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWG" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "DWG" ), oCurrentJob, ref allTargetFolders );
						}
					}


					if ( !oCurrentJob.DWFSettings.UseDefaultSavePath )
					{ //use DWF custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.DWFSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.DWFSettings.CreateDWFSubFolder, "DWF", ".dwf", ref allTargetFolders );
						}
						else
						{
							if ( IsValidPath( oCurrentJob.DWFSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWF" ), oCurrentJob.DWFSettings.CustomSavePath, oCurrentJob, ref allTargetFolders );
							}
							else
							{
								Log.Write( "DWF custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "DWF" ), oCurrentJob, ref allTargetFolders );
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.DWFSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, "DWF", ".dwf", ref allTargetFolders );
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DWF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "DWF" ), oCurrentJob, ref allTargetFolders );
						}
					}


					if ( !oCurrentJob.DXFSettings.UseDefaultSavePath )
					{ //use DXF custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.DXFSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.DXFSettings.CreateDXFSubFolder, "DXF", ".dxf", ref allTargetFolders );
						}
						else
						{
							if ( IsValidPath( oCurrentJob.DXFSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DXF" ), oCurrentJob.DXFSettings.CustomSavePath, oCurrentJob, ref allTargetFolders);
							}
							else
							{
								Log.Write( "DXF custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DXF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, @"DXF" ), oCurrentJob, ref allTargetFolders);
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.DXFSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, @"DXF", ".dxf", ref allTargetFolders);
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\DXF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, @"DXF" ), oCurrentJob, ref allTargetFolders);
						}
					}


					if ( !oCurrentJob.PDFSettings.UseDefaultSavePath )
					{ //use PDF custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.PDFSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.PDFSettings.CreatePDFSubFolder, "PDF", ".pdf", ref allTargetFolders );
						}
						else
						{
							if ( IsValidPath( oCurrentJob.PDFSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\PDF" ), oCurrentJob.PDFSettings.CustomSavePath, oCurrentJob, ref allTargetFolders );
							}
							else
							{
								Log.Write( "PDF custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\PDF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "PDF" ), oCurrentJob, ref allTargetFolders );
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.PDFSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, "PDF", ".pdf", ref allTargetFolders );
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\PDF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "PDF" ), oCurrentJob, ref allTargetFolders );
						}
					}


					if ( !oCurrentJob.TIFFSettings.UseDefaultSavePath )
					{ //use TIFF custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.TIFFSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.TIFFSettings.CreateTIFFSubFolder, "TIFF", ".tiff", ref allTargetFolders );
						}
						else
						{
							if ( IsValidPath( oCurrentJob.TIFFSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\TIFF" ), oCurrentJob.TIFFSettings.CustomSavePath, oCurrentJob, ref allTargetFolders );
							}
							else
							{
								Log.Write( "TIFF custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\TIFF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "TIFF" ), oCurrentJob, ref allTargetFolders );
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.TIFFSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, "TIFF", ".tiff", ref allTargetFolders );
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\TIFF" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "TIFF" ), oCurrentJob, ref allTargetFolders );
						}
					}

					if ( !oCurrentJob.JPEGSettings.UseDefaultSavePath )
					{ //use JPEG custom save path (system defined save path and original subfolders are not available)
						if ( oCurrentJob.JPEGSettings.SaveInDrawingPath )
						{
							SaveFilesInOriginPaths(oCurrentJob.DrawingFiles, datiArray, oCurrentJob.JPEGSettings.CreateJPEGSubFolder, "JPEG", ".jpg", ref allTargetFolders);
						}
						else
						{
							if ( IsValidPath( oCurrentJob.JPEGSettings.CustomSavePath ) )
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\JPEG" ), oCurrentJob.JPEGSettings.CustomSavePath, oCurrentJob, ref allTargetFolders);
							}
							else
							{
								Log.Write( "JPEG custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\JPEG" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "JPEG" ), oCurrentJob, ref allTargetFolders);
							}
						}
					}
					else
					{
						//use a system defined save path - also prepare for customized subfolder settings
						if ( oCurrentJob.JPEGSettings.RebuildDirectoryStructure )
						{
							SaveFilesInDirectoryStructure( oCurrentJob, datiArray, "JPEG", ".jpg", ref allTargetFolders );
						}
						else
						{
							CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\JPEG" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "JPEG" ), oCurrentJob, ref allTargetFolders);
						}
					}

					// Every CAD export format shares one CADSettings. Only the server subfolder
					// name (DisplayName) and the extension differ per format.
					foreach ( FX64_CadFormat itemCAD in oCurrentJob.CADSettings.ExportFormats )
					{
						if ( !oCurrentJob.CADSettings.UseDefaultSavePath )
						{ //use CAD custom save path (system defined save path and original subfolders are not available)
							if ( oCurrentJob.CADSettings.SaveInDrawingPath )
							{
								SaveFilesInOriginPaths( oCurrentJob.DrawingFiles, datiArray, oCurrentJob.CADSettings.CreateSubFolderCAD , itemCAD.DisplayName, itemCAD.Extension, ref allTargetFolders);
							}
							else
							{
								if ( IsValidPath( oCurrentJob.CADSettings.CustomSavePath ) )
								{
									CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\" + itemCAD.DisplayName ), oCurrentJob.CADSettings.CustomSavePath, oCurrentJob, ref allTargetFolders);
								}
								else
								{
									Log.Write( itemCAD.DisplayName + " custom save path is empty or invalid, use job target path instead (legacy config workaround - new version of config dlg forces the user to specify a valid path or pick a different path option)" );
									CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\" + itemCAD.DisplayName ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, itemCAD.DisplayName ), oCurrentJob, ref allTargetFolders);
								}
							}
						}
						else
						{
							//use a system defined save path - also prepare for customized subfolder settings
							if ( oCurrentJob.CADSettings.RebuildDirectoryStructure )
							{
								SaveFilesInDirectoryStructure( oCurrentJob, datiArray, itemCAD.DisplayName, itemCAD.Extension, ref allTargetFolders );
							}
							else
							{
								CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\" + itemCAD.DisplayName ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, itemCAD.DisplayName ), oCurrentJob, ref allTargetFolders);
							}
						}
					}

					// PrintToFile output is always copied to TargetDirectory\PrintToFile, and any
					// error there is ignored.
					try
					{
						CopyFolder( System.IO.Path.Combine( oCurrentJob.ServerJobDirectory, oCurrentJob.JobName + @"\PrintToFile" ), System.IO.Path.Combine( oCurrentJob.TargetDirectory, "PrintToFile" ), oCurrentJob, ref allTargetFolders);
					}
					catch
					{
					}
				}
				else
				{
					// Reached when the server job folder has no files or couldn't be read.
					TORDARIX_Utility.Log( "GetFiles: " + oCurrentJob.ServerJobDirectory + "\\" + oCurrentJob.JobName );
				}

			}
			catch ( Exception ex1 )
			{
				TORDARIX_Utility.Log( "CreateDirectory: " + ex1.ToString() );
			}
        }

		/// <summary>
		/// Accepts a path only if GetFullPath returns it unchanged, which means it is absolute and
		/// already normalised. "C:\Out" passes, while "Out" and "C:\a\..\b" do not. Empty or null
		/// input throws and yields false.
		/// </summary>
		private bool IsValidPath( string path )
		{
			try
			{
				string fullPath = System.IO.Path.GetFullPath( path );
				return fullPath == path;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Copies the top-level files of source into target, not its subfolders, and deletes each
		/// source file after a successful copy. A source folder that doesn't exist is a no-op.
		/// </summary>
		private void CopyFolder( string source, string target, Job oJob, ref List<string> allTargetFolders )
        {
            bool sucessAll = true;

			if ( System.IO.Directory.Exists( source ) )
			{
				if ( !System.IO.Directory.Exists( target ) )
				{
					// A target folder that can't be made skips this format alone; the files stay
					// on the server.
					try
					{
						System.IO.Directory.CreateDirectory( target );
					}
					catch ( Exception ex )
					{
						TORDARIX_Utility.Log( "CreateDirectory: " + ex.ToString() );
						return;
					}
				}

				foreach ( string file in System.IO.Directory.GetFiles( source ) )
				{
					try
					{
						// The naming rule may add a suffix to the target name before the existence
						// check.
						string targetFileName = System.IO.Path.Combine( target, System.IO.Path.GetFileName( file ) );
						targetFileName = oJob.NamingRule.applySuffixToFileName( targetFileName );
						// Only under the NoSuffix rule is an existing target deleted first. If
						// DeleteFile fails, the first exported file with the same file name, under
						// the first drawing whose name matches without extension, is downgraded to
						// PartialSuccess with an appended error note.
						if
						(
							System.IO.File.Exists( targetFileName ) &&
							oJob.NamingRule.NamingRule == FX64NamingRulesEnum.NoSuffix &&
							!DeleteFile( targetFileName )
						)
						{
							// error in file: No write access for target folder
							// another possibility: target file could not be deleted since user has write access but not delete permissions
							bool bMarked = false;
							foreach ( InventorFile item in oJob.DrawingFiles )
							{
								if ( System.IO.Path.GetFileNameWithoutExtension( item.ToString() ) != System.IO.Path.GetFileNameWithoutExtension( targetFileName ) )
								{
									continue;
								}

								foreach ( FileAndStatus item2 in item.ExportedFiles )
								{
									if ( System.IO.Path.GetFileName( item2.File ) == System.IO.Path.GetFileName( targetFileName ) )
									{
										item2.Status = SuccessEnum.PartialSuccess;
										item2.ErrorInfo += ( item2.ErrorInfo == "" ? "" : Environment.NewLine ) + "existing file in target folder could not be replaced by new file version";
										bMarked = true;
										break;
									}
								}

								if ( bMarked )
								{
									break;
								}
							}
						}
						// File.Copy doesn't overwrite, so a target that still exists makes this
						// throw and counts as a failure. Only copied files are added to
						// allTargetFolders.
						System.IO.File.Copy( file, targetFileName );
                        allTargetFolders.Add(targetFileName);
                    }
					catch
					{
						// sucessAll stays false for the rest of the loop. Later files are still
						// copied, but none of them, nor the source folder, are deleted from the
						// server.
						sucessAll = false;
					}

					if ( sucessAll )
					{
						try
						{
							System.IO.File.Delete( file );
						}
						catch
						{
							sucessAll = false;
						}
					}
				}

				// Directory.Delete is not recursive, so a source folder that still holds
				// subfolders or files stays, and the error is ignored.
				if ( sucessAll )
				{
					try
					{
						System.IO.Directory.Delete( source );
					}
					catch
					{
					}
				}

			}
		}

		/// <summary>
		/// Returns true only if the file is gone. First it clears read-only and deletes. If that
		/// fails, it sets the current user as owner on the file's FileSecurity object under
		/// SeTakeOwnershipPrivilege and tries the delete again.
		/// </summary>
		private bool DeleteFile( string targetFileName )
		{
			FileInfo targetFileNameEx = new System.IO.FileInfo( targetFileName );
			// first try to delete nicely knowing our rights
			try
			{
				if ( targetFileNameEx.IsReadOnly )
					targetFileNameEx.IsReadOnly = false;
				System.IO.File.Delete( targetFileName );
				return true;
			}
			catch
			{
				// unable to delete target file, try to take ownership
			}

			// Exceptions from GetAccessControl, and any other than PrivilegeNotHeldException
			// below, leave this method. In CopyFolder they land in the per-file catch.
			System.Security.AccessControl.FileSecurity oFileSecuritySettings = System.IO.File.GetAccessControl( targetFileName );
			bool bReset = false;
			try
			{
				PrivilegeClass.Privilege privTakeOwner = new PrivilegeClass.Privilege( "SeTakeOwnershipPrivilege" );
				privTakeOwner.Enable();
				oFileSecuritySettings.SetOwner( new System.Security.Principal.NTAccount( Environment.UserDomainName, Environment.UserName ) );
				bReset = true;
				privTakeOwner.Revert();
			}
			catch ( System.Security.AccessControl.PrivilegeNotHeldException )
			{
				// unable to set ownership
				return false;
			}

			// bReset is true only when SetOwner ran without throwing, so the second delete attempt
			// happens only then.
			if ( bReset )
			{
				// retry to delete the file after taking ownership
				try
				{
					if ( targetFileNameEx.IsReadOnly )
						targetFileNameEx.IsReadOnly = false;
					System.IO.File.Delete( targetFileName );
					return true;
				}
                catch
				{
					// unable to delete target file
				}
			}
            return false;
		}

		/// <summary>
		/// Places each server file with the given extension under TargetDirectory, mirroring the
		/// source drawing's folder path without its drive or share root, inside a SubFolder folder.
		/// Each placed path is added to allFileTargets. The drawing is looked up in oCurrentJob,
		/// while placement uses oJob.
		/// </summary>
		private void SaveFilesInDirectoryStructure( Job oJob, string[] serverfiles, string SubFolder, string extension, ref List<string> allFileTargets)
		{
			string FolderSource = "";
			string FolderTarget = "";
			foreach ( string file in serverfiles )
			{
				// The extension match ignores case but is otherwise exact, so the extension passed
				// in decides which files are picked.
				if (System.IO.Path.GetExtension( file ).ToUpper().Equals( extension.ToUpper() ))
				{
					FolderSource = "";
					try
					{
						// Only server files that are a drawing's output are placed, under that
						// drawing's folder. Any other file leaves FolderSource empty and is skipped.
						FolderSource = oCurrentJob.DrawingFiles.OfType<InventorFile>().FirstOrDefault( x => oCurrentJob.GetPrintFileName( x ).Equals( file ) ).FileState.File;
					}
					catch
					{
						FolderSource = "";
					}

					// For a drawing at C:\Proj\Sub\A.idw with TargetDirectory D:\Out and SubFolder
					// PDF, the steps below strip the "C:\" root to get D:\Out\Proj\Sub\PDF. A.pdf
					// is then placed inside it. CreateDirectory failures here are not caught in
					// this method and end CopyFilesToTarget's remaining formats via its outer
					// catch.
					if ( FolderSource != "" )
					{
						if ( !System.IO.Directory.Exists( oJob.TargetDirectory ) )
						{
							System.IO.Directory.CreateDirectory( oJob.TargetDirectory );
						}

						//Create Sources folder on target if it does not already exist
						FolderTarget = System.IO.Path.GetDirectoryName( FolderSource );
						//remove Directory root or UNC part
						FolderTarget = oJob.TargetDirectory + @"\" + FolderTarget.Substring( System.IO.Path.GetPathRoot( FolderTarget ).Length );
						//add subfolder
						FolderTarget = System.IO.Path.Combine( FolderTarget, SubFolder );

						if ( !System.IO.Directory.Exists( FolderTarget ) )
						{
							System.IO.Directory.CreateDirectory( FolderTarget );
						}

						FolderTarget = System.IO.Path.Combine( FolderTarget, System.IO.Path.GetFileName( file ) );

						// Unlike CopyFolder, this overwrites an existing target. A file that can't be
						// replaced stays on the server, and the next file is copied.
						try
						{
							System.IO.File.Copy( file, FolderTarget, true );
						}
						catch ( Exception ex )
						{
							TORDARIX_Utility.Log( "Copy " + file + ": " + ex.ToString() );
							continue;
						}
                        // The path is recorded only after a successful copy. The server copy is
                        // then removed, and a failed delete leaves it behind silently.
                        allFileTargets.Add(FolderTarget);
                        try
						{
							System.IO.File.Delete( file );
						}
						catch
						{
						}
					}
				}
			}
		}
	}
}
