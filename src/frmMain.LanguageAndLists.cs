/*
 * Part of the main form that sets every caption and status text for German or English, lists
 * finished jobs and drawings, and reads or writes files. Job logs come from the JobLogs and
 * FailedJobs folders under _serverExchangeFolder; they are merged, kept only for this machine and
 * shown newest first in lvwFinishedJobs. Drawing rows come either from a text file of paths or
 * from the checked nodes of trvAssembly. Drawings are opened through _apprentice to read sheet
 * data, thumbnails and validity, and each one is closed again before the method returns.
 * InitializeLanguage should run before the lists are filled, because the yes/no strings and status
 * label texts it stores are used later.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.IO;
using System.Linq;
using System.Data.OleDb;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using Inventor;
using System.Drawing;
using System.Drawing.Imaging;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using System.IO.Pipes;
using PeldaRixDll;

namespace PeldaRix
{
    public partial class frmMain : Form
    {
        /// Handling of language resources and translation
        private void InitializeLanguage()
        {
            // Only the exact value "Deutsch" selects the German texts; any other value, including
            // null, falls through to the English branch.
            if (TORDARIX_Utility.Language == "Deutsch")
            {
                // These message strings are stored in fields rather than shown now, so popups
                // created later appear in the language chosen here.
                sMsgPopUpFileWarning = "Nicht alle Dateien wurden erfolgreich erstellt!";
                sMsgPopUpFileSuccess = "Die Dateien wurden erfolgreich erstellt";
                sMsgPopUpFileFailed = "Die Erstellung der Dateien ist fehlgeschlagen";
                sMsgPopUpFolderOpen = "Klicken Sie hier um den/die Zielordner zu öffnen…";

                cmdOpenFileLocation.Text = "Dateipfad öffnen";
                cmdFileLocationsToList.Text = "Dateinamen/-pfade in Liste ausgeben";                
                cmdSelectedFileLocationsToList.Text = "angehakte Dateinamen/-pfade in Liste ausgeben";

                sTrialMessageSelectFunctions = "Diese Funktion ist in der Demo Version von PeldaRix deaktiviert.";
                sTrialMessageCheckItems = "Sie können in der Demo Version von PeldaRix maximal 10 Zeichnungen gleichzeitig auswählen.";

                chkRecurse_Folder.Text = "Unterordner rekursiv durchsuchen";
                tspConfiguration.Text = "Konfiguration";
                grpOutput.Text = "Ausgabe";
                grpNetworkServers.Text = "Netzwerkserver";

                tabFolder.Text = "Ordnerbezogene Bearbeitung";
                tabProject.Text = "Projektbezogene Bearbeitung";
                tabVault.Text = "Vault Bearbeitung";
                tabList.Text = "Dateiliste";
                tabFilelistSource.Text = tabProjectSource.Text = tabVaultSource.Text = "Quelle";
                tabPageFiles.Text = "Dateien";
                tabPageJob.Text = "Job";

                tspHelp.Text = "Hilfe";
                tspDocs.Text = "Inhalt";
                tspSupport.Text = "Logdateien senden";
                tspContact.Text = "Kontakt";

                // The _tspLabel fields are text pieces that other code puts together into status
                // bar messages; only _tspLabel13 is shown directly, at the end of this branch.
                _tspLabel1 = "Prüfe:";
                _tspLabel11 = "Baugruppe eingelesen";
                _tspLabel12 = "Lade:";
                _tspLabel13 = "Bereit";
                _tspLabel21 = "Status:";
                _tspLabel22 = "Zeichnungsdateien werden gesucht…";
                _tspLabel23 = "Prüfe Zeichnung…";
                _tspLabel24 = "Gefunden:";
                _tspLabel25 = "Zeichnungen";
                _tspLabel31 = "Prüfe Abhängigkeiten…";
                _tspLabel32 = "Prüfe Datei:";
                _tspLabel34 = "von";
                _tspLabel35 = "Alle Referenzen geprüft";

                // _yesString and _noString are read by SetPrinterToNewListView for the all-black
                // column, so printer rows built before this method runs would show the old values.
                _yesString = "ja";
                _noString = "nein";
                _lockedString = "gesperrt";
                _checkedOutString = "ausgecheckt";

                
                colProjectName.Text = "Projektname";
                colProjectPath.Text = "Projektpfad";

                Datei.Text = "Datei";
                Blätter.Text = "Blätter";
                Format.Text = "Format";
                Orientation.Text = "Ausrichtung";

                labUser.Text = "Benutzer";
                labPassword.Text = "Passwort";
                labServer.Text = "Server";
                labVault.Text = "Vault";
                cmdLogIn.Text = "Login";

                clmFileName.Text = "Dateiname";
                clmVersion.Text = "Version";
                clmCreatedBy.Text = "Erstellt von";
                clmCheckInDate.Text = "Eingecheckt";
                clmLockedOrCheckedOut.Text = "gesperrt";

                chkWinAuth.Text = "Windows Anmeldung";

                selektionToolStripMenuItem.Text = selektionToolStripMenuItem1.Text = "Selektion";
                alleSelektierenToolStripMenuItem.Text = alleSelektierenToolStripMenuItem1.Text = "alle Selektieren";
                alleDeselektierenToolStripMenuItem.Text = alleDeselektierenToolStripMenuItem1.Text = "alle Deselektieren";
                selektionUmkehrenToolStripMenuItem.Text = selektionUmkehrenToolStripMenuItem1.Text = "selektion Umkehren";
                tspReferenzenDeselektieren.Text = "Referenzkomponenten Deselektieren";
                floatingTooltipToolStripMenuItem.Text = "Vorschau";

                clmServerName.Text = "Servername";
                clmStatus.Text = "Status";

                grpServerSettings.Text = "Server Einstellungen";
                columnHeader1.Text = columnHeaderJobName.Text = "Jobname";
                columnHeader2.Text = columnHeaderJobStatus.Text = "Jobstatus";
                columnHeader4.Text = columnHeaderExecutingTime.Text = "Ausführungszeit";
                columnHeader5.Text = columnHeaderProgress.Text = "Fortschritt";
                grpFinishedJobs.Text = "Abgearbeitete Jobs";

                cmdRefresh.Text = "Aktualisieren";
                cmdRefreshVault.Text = "Vault aktualisieren";
                cmdAbortSearch.Text = "Suche abbrechen";
                cmdCancelTab0.Text = "Abbruch";
                cmdBack.Text = "Zurück";
                cmdNext.Text = "Weiter";

                openJobFolderToolStripMenuItem.Text = "Job Ordner öffnen";
                showJobReportToolStripMenuItem.Text = "Job Report anzeigen";
                deleteSelectedItemToolStripMenuItem.Text = "Markierten Eintrag löschen";
                deleteAllItemsToolStripMenuItem.Text = "Alle Einträge löschen";

                // The status label starts with the ready text of the chosen language.
                tspLabel1.Text = _tspLabel13;
            }
            else
            {
                // The English branch sets the same fields and controls as the German branch, so
                // that switching language replaces every text.
                sMsgPopUpFileWarning = "Not all files were created successfully";
                sMsgPopUpFileSuccess = "All files were successfully created";
                sMsgPopUpFileFailed = "Creating files failed";
                sMsgPopUpFolderOpen = "Click here to open target directory…";

                cmdOpenFileLocation.Text = "Open file location";
                cmdFileLocationsToList.Text = "Write file names/locations to list";
                cmdSelectedFileLocationsToList.Text = "Write checked file names/locations to list";

                sTrialMessageSelectFunctions = "This function is disabled in the Trial Version of PeldaRix.";
                sTrialMessageCheckItems = "In the Trial Version of PeldaRix you may not select more than 10 drawings at the same time.";

                chkRecurse_Folder.Text = "search subdirectories recursively";
                tspConfiguration.Text = "Configuration";
                grpOutput.Text = "Output";
                grpNetworkServers.Text = "Network Servers";

                tabFolder.Text = "Folder oriented processing";
                tabProject.Text = "Project oriented processing";
                tabVault.Text = "Vault processing";
                tabList.Text = "Filelist";
                tabFilelistSource.Text = "Source";
                tabPageFiles.Text = "Files";
                tabPageJob.Text = "Job";

                tspHelp.Text = "Help";
                tspDocs.Text = "Documentation";
                tspSupport.Text = "Send log files";
                tspContact.Text = "Contact";

                _tspLabel1 = "Checking:";
                _tspLabel11 = "Assembly read";
                _tspLabel12 = "Loading:";
                _tspLabel13 = "Ready";
                _tspLabel21 = "Status:";
                _tspLabel22 = "Gathering drawing files…";
                _tspLabel23 = "Checking drawings…";
                _tspLabel24 = "Found:";
                _tspLabel25 = "drawings";
                _tspLabel31 = "Checking references…";
                _tspLabel32 = "Checking file:";
                _tspLabel34 = "from";
                _tspLabel35 = "All references checked";

                _yesString = "yes";
                _noString = "no";
                _lockedString = "locked";
                _checkedOutString = "checked out";

                colProjectName.Text = "Project name";
                colProjectPath.Text = "Project location";

                Datei.Text = "File";
                Blätter.Text = "Sheets";
                Format.Text = "Format";
                Orientation.Text = "Orientation";

                labUser.Text = "User";
                labPassword.Text = "Password";
                labServer.Text = "Server";
                labVault.Text = "Vault";
                cmdLogIn.Text = "Login";

                clmFileName.Text = "File name";
                clmVersion.Text = "Version";
                clmCreatedBy.Text = "Created by";
                clmCheckInDate.Text = "Check in date";
                clmLockedOrCheckedOut.Text = "locked";

                chkWinAuth.Text = "Windows Authentication";

                selektionToolStripMenuItem.Text = selektionToolStripMenuItem1.Text = "Selection";
                alleSelektierenToolStripMenuItem.Text = alleSelektierenToolStripMenuItem1.Text = "Select all";
                alleDeselektierenToolStripMenuItem.Text = alleDeselektierenToolStripMenuItem1.Text = "Deselect all";
                selektionUmkehrenToolStripMenuItem.Text = selektionUmkehrenToolStripMenuItem1.Text = "Invert selection";
                tspReferenzenDeselektieren.Text = "Deselect Reference Components";
                floatingTooltipToolStripMenuItem.Text = "Thumbnail tooltip";

                clmServerName.Text = "Server name";
                clmStatus.Text = "Status";

                grpServerSettings.Text = "Server settings";
                columnHeader1.Text = columnHeaderJobName.Text = "Job name";
                columnHeader2.Text = columnHeaderJobStatus.Text = "Job status";
                columnHeader4.Text = columnHeaderExecutingTime.Text = "Execution time";
                columnHeader5.Text = columnHeaderProgress.Text = "Progress";
                grpFinishedJobs.Text = "Finished Jobs";
                cmdRefresh.Text = "Refresh";
                cmdRefreshVault.Text = "Refresh vault";
                cmdAbortSearch.Text = "Abort";
                cmdCancelTab0.Text = "Cancel";
                cmdBack.Text = "Back";
                cmdNext.Text = "Next step";

                openJobFolderToolStripMenuItem.Text = "Open Job Folder";
                showJobReportToolStripMenuItem.Text = "Show Job Report";
                deleteSelectedItemToolStripMenuItem.Text = "Delete Selected Item";
                deleteAllItemsToolStripMenuItem.Text = "Delete All Items";

                tspLabel1.Text = _tspLabel13;
            }
            // The window title is set after the branch because it is the same in both languages.
            this.Text = "PeldaRix 2022 Client";
        }

        /// <summary>
        /// sets the already finished jobs to the list
        /// </summary>
        private void SetFinishedJobsToList(Job argCurrentJob = null)
        {
            // Both folders sit under the shared exchange folder; the JobLogs folder holds active
            // logs and the FailedJobs folder holds failed ones.
            string activeJobLogFolder = Path.Combine(_serverExchangeFolder, "JobLogs");
            string failedJobLogFolder = Path.Combine(_serverExchangeFolder, "FailedJobs");

            // Both start as empty collections, so the merge and filter below still work when a
            // folder does not exist.
            JobLogs activeLogs = new JobLogs();
            JobLogs failedLogs = new JobLogs();

            if (activeJobLogFolder != "")
            {
                if (Directory.Exists(activeJobLogFolder)) { activeLogs = new JobLogs(activeJobLogFolder); }
                else { activeLogs = new JobLogs(); }
            }

            if (failedJobLogFolder != "")
            {
                if (Directory.Exists(failedJobLogFolder)) { failedLogs = new JobLogs(failedJobLogFolder); }
            }

            if (failedLogs != null)
            {
                // The failed logs are merged before the filter and sort so that they are filtered
                // and ordered together with the active ones.
                activeLogs.JobCollection.AddRange(failedLogs.JobCollection);
            }

            // Only logs whose ClientMachine equals this computer's name, ignoring case, are kept,
            // newest CreationTime first. The new list still holds the same JobLog objects, which
            // is why the Contains check on failedLogs below can still find a matched log.
            activeLogs.JobCollection = activeLogs.JobCollection
                .Where(jl => jl.ClientMachine.ToLower() == Environment.MachineName.ToLower())
                .OrderByDescending(job => job.CreationTime).ToList();

            // When a finished job is passed in, its result is written into its log before the list
            // is drawn, so the list shows the result at once.
            if (argCurrentJob != null) // add JobSuccess to the Job log
            {
                try
                {
                    // The log of the job that has just finished, found by its file name.
                    JobLog log = activeLogs.JobCollection.FirstOrDefault(jl => Path.GetFileNameWithoutExtension(jl.JobName) == argCurrentJob.JobName);

                    if (log != null)
                    {
                        // The stored job object is loaded before FinishedJob is replaced, and the
                        // log is then saved back.
                        activeLogs.LoadInventorJobObject(log);
                        log.FinishedJob = argCurrentJob;

                        // A log that came from the failed collection is written back to
                        // FailedJobs; every other match goes back to JobLogs, so a log stays in
                        // the folder it was read from.
                        if (failedLogs.JobCollection.Count > 0 && failedLogs.JobCollection.Contains(log))
                        {
                            activeLogs.UpdateInventorJobObject(log, failedJobLogFolder);
                        }
                        else { activeLogs.UpdateInventorJobObject(log, activeJobLogFolder); }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while updating the log is shown to the user and logged, and the
                    // list is still filled afterwards.
                    System.Windows.Forms.MessageBox.Show(e.ToString());

                    TORDARIX_Utility.Log("Failed to add the ConversionSuccessState object to the Job Log");
                }
            }

            FillJobList(activeLogs);
        }

        /// <summary>
        /// Fills the jobs into the JobListView
        /// </summary>
        private void FillJobList(JobLogs content)
        {
            // BeginUpdate and EndUpdate stop the list from redrawing for each row while it is
            // cleared and refilled.
            lvwFinishedJobs.BeginUpdate();
            lvwFinishedJobs.Items.Clear();

            // When SearchDirectory equals the empty string, no rows are added and the list stays
            // empty.
            if (content.SearchDirectory != "")
            {
                // Each row has four columns: job name without extension, status, date and time,
                // and progress.
                foreach (JobLog log in content.JobCollection)
                {
                    ListViewItem item;

                    // A log with no finished job is shown as failedByEx in red, with the creation
                    // time, the progress text "invalid", image 6 and no Tag, so code that reads
                    // the Tag finds none for such rows.
                    if (log.FinishedJob == null)
                    {
                        item = new ListViewItem(new string[] {
                                Path.GetFileNameWithoutExtension(log.JobName),
                                Job.EnumJobStatus.failedByEx.ToString(),
                                log.CreationTime.ToShortDateString() + " " + log.CreationTime.ToShortTimeString(),
                                "invalid" }
                             );

                        item.ForeColor = Color.Red;

                        item.StateImageIndex = item.ImageIndex = 6;
                    }
                    else
                    {
                        // The first comment entry is taken when comments exist; a null comment
                        // array gives an empty string.
                        string jobCommentString;
                        if (log.FinishedJob.Comment == null) jobCommentString = "";
                        else jobCommentString = log.FinishedJob.Comment[0];

                        item = new ListViewItem(new string[] {
                                Path.GetFileNameWithoutExtension(log.JobName),
                                log.FinishedJob.JobSuccess.ToString(),
                                log.FinishedJob.ExecutionDate.ToShortDateString() + " " + log.FinishedJob.ExecutionDate.ToShortTimeString(),
                                log.FinishedJob.GetJobProgress() }
                        );

                        // The Tag keeps the JobLog so that later actions on the row can reach the
                        // log.
                        item.Tag = log;

                        // The icon follows the result: successful gives 5 unless the job status is
                        // failedByEx, which gives 6; incomplete gives 5; failed gives 7; error
                        // gives 6. Other values keep the default image.
                        switch (log.FinishedJob.JobSuccess)
                        {
                            case AnalysisResultEnum.conversionSuccessful:
                                {
                                    if (log.FinishedJob.JobStatus == Job.EnumJobStatus.failedByEx)
                                    {
                                        item.StateImageIndex = item.ImageIndex = 6;
                                    }
                                    else { item.StateImageIndex = item.ImageIndex = 5; }
                                }
                                break;
                            case AnalysisResultEnum.conversionIncomplete:
                                {
                                    item.StateImageIndex = item.ImageIndex = 5;
                                }
                                break;
                            case AnalysisResultEnum.conversionFailed:
                                {
                                    item.StateImageIndex = item.ImageIndex = 7;
                                }
                                break;
                            case AnalysisResultEnum.error:
                                {
                                    item.StateImageIndex = item.ImageIndex = 6;
                                }
                                break;
                        }
                    }

                    lvwFinishedJobs.Items.Add(item);
                }
            }
            lvwFinishedJobs.EndUpdate();
        }

        /// <summary>
        /// Reorders the JobListView by alphanumeric order.
        /// </summary>
        /// <param name="bDescending">If true: Descending order 9-1. if false 1-9</param>
        internal void ReorderFinishedJobs(bool bDescending = true)
        {
            lvwFinishedJobs.BeginUpdate();

            // The rows are copied into a separate list first, because clearing the control empties
            // its Items collection.
            List<ListViewItem> reorderList = lvwFinishedJobs.Items.OfType<ListViewItem>().ToList();

            if (bDescending == true)
            {
                // Sorting uses the row text, which is the job name, as a string and not as a
                // number. For example, in ascending order "Job10" comes before "Job9" because the
                // character '1' sorts before '9'.
                reorderList = reorderList.OrderByDescending(item => item.Text).ToList();
            }
            else
            {
                reorderList = reorderList.OrderBy(item => item.Text).ToList();
            }

            // The sorted rows are put back after the clear, so the control holds the same items in
            // the new order.
            lvwFinishedJobs.Items.Clear();
            lvwFinishedJobs.Items.AddRange(reorderList.ToArray());

            lvwFinishedJobs.EndUpdate();
        }
        /// <summary>
        /// Adds sheet count, sheet format and orientation of the first sheet to the row Item, and
        /// stores the first referenced file's full path in its Tag. Inventor collections start at
        /// 1, so index 1 is the first sheet and the first reference. Exceptions are ignored, so a
        /// drawing that cannot be read keeps its row with only the columns added before the
        /// failure.
        /// </summary>
        private void GetDrawingInformation(ListViewItem Item, string File)
        {
            try
            {
                // The shared _drawing field holds the open document only while this method runs.
                _drawing = (ApprenticeServerDrawingDocument)_apprentice.Open(File);
                Item.SubItems.Add(_drawing.Sheets.Count.ToString());
                // The enum name is shortened for display. For example, kA3DrawingSheetSize loses
                // "k" and then "DrawingSheetSize" and becomes "A3"; orientation
                // kLandscapePageOrientation becomes "Landscape" in the same way.
                Item.SubItems.Add(_drawing.Sheets[1].Size.ToString().Replace("k", "").Replace("DrawingSheetSize", ""));
                Item.SubItems.Add(_drawing.Sheets[1].Orientation.ToString().Replace("k", "").Replace("PageOrientation", ""));
                Item.Tag = _drawing.ReferencedFiles[1].FullFileName;
            }
            catch
            {
            }
            finally
            {
                // Each drawing is closed once its row is filled.
                if (_drawing != null) _drawing.Close();
                // Setting the field to null makes the next call start without a document left over
                // from this one.
                _drawing = null;
            }
        }

        /// <summary>
        /// Reads a text file with one path per line and adds a row for each line that names an
        /// existing file ending in idw or dwg, ignoring case, using image 6 for idw and 8 for dwg.
        /// Lines that match neither are skipped. With Append false the list is cleared first. Any
        /// exception stops the reading without a message, and rows added before it remain.
        /// </summary>
        private void GetDrawingsFromFile(string FileName, bool Append)
        {
            try
            {
                if (Append == false)
                    lvwDrawings.Items.Clear();
                using (StreamReader Reader = new StreamReader(FileName))
                {
                    string File = null;
                    while ((File = Reader.ReadLine()) != null)
                    {
                        if (System.IO.File.Exists(File) && File.ToLower().EndsWith("idw"))
                        {
                            // Items.Add returns the new row, so GetDrawingInformation fills the
                            // same row that was just added.
                            GetDrawingInformation(lvwDrawings.Items.Add(File, 6), File);
                        }
                        else if (System.IO.File.Exists(File) && File.ToLower().EndsWith("dwg"))
                        {
                            GetDrawingInformation(lvwDrawings.Items.Add(File, 8), File);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a row with printer name, format, scale mode, paper source and the all-black flag,
        /// and keeps the Printer object in the Tag so that the settings can be read back from the
        /// selected row.
        /// </summary>
        private ListViewItem SetPrinterToNewListView(Printer newPrinter)
        {
            string printerName = newPrinter.PrinterName;
            FX64PaperSize drawingPaperSize = newPrinter.DrawingPaperSize;
            string paperSourceName = newPrinter.PaperSourceName;
            PrintScaleModeEnum newPrintScale = newPrinter.ScaleMode;
            bool printBlack = newPrinter.AllColorsBlack;
            bool printToFile = newPrinter.PrintToFile;

            ListViewItem item = new ListViewItem(printerName);
            // An empty format name is shown as the localized default-format text from _myLanguage
            // instead of a blank cell.
            if (drawingPaperSize.FormatName == "") item.SubItems.Add(_myLanguage.GetString("DrawingFormat1")); else item.SubItems.Add(drawingPaperSize.FormatName);
            // Each of the four scale modes is shown with its localized resource text.
            switch (newPrintScale)
            {
                case PrintScaleModeEnum.kPrintBestFitScale:
                    item.SubItems.Add(_myLanguage.GetString("radBestFit"));
                    break;
                case PrintScaleModeEnum.kPrintFitToActiveWindow:
                    item.SubItems.Add(_myLanguage.GetString("radActiveWindow"));
                    break;
                case PrintScaleModeEnum.kPrintCustomScale:
                    item.SubItems.Add(_myLanguage.GetString("radCustomScale"));
                    break;
                case PrintScaleModeEnum.kPrintFullScale:
                    item.SubItems.Add(_myLanguage.GetString("radModel1To1"));
                    break;
            }
            // An empty paper source name is shown as the localized default paper source text.
            if (paperSourceName == "") item.SubItems.Add(_myLanguage.GetString("radDefaultPaperSource")); else item.SubItems.Add(paperSourceName);
            if (printBlack == true) item.SubItems.Add(_yesString); else item.SubItems.Add(_noString);

            item.Tag = newPrinter;
            item.ImageIndex = 0;

            return item;
        }

        /// <summary>
        /// Reads an object of type NewType from the XML file at XMLPath. On any failure, such as a
        /// missing file or XML that does not match the type, NewObject is null and the result is
        /// false. The reader is closed in the finally block on both paths.
        /// </summary>
        internal bool GetObjectFromXML(string XMLPath, out object NewObject, Type NewType)
        {
            StreamReader Reader = null;
            try
            {
                Reader = new StreamReader(XMLPath);
                XmlSerializer Serializer = new XmlSerializer(NewType);
                NewObject = Serializer.Deserialize(Reader);
                return true;
            }
            catch
            {
                NewObject = null;
                return false;
            }
            finally
            {
                if (Reader != null) Reader.Close();
            }
        }

        /// <summary>
        /// Writes NewObject as XML to NewFileName and returns true on success; errors are logged
        /// and give false. The serializer is built from the object's runtime type, so a derived
        /// object is written with its own members.
        /// </summary>
        internal bool SetObjectToXML(string NewFileName, object NewObject)
        {
            StreamWriter Writer = null;
            try
            {
                XmlSerializer Serializer = new XmlSerializer(NewObject.GetType());
                // FileMode.Create makes a new file or empties an existing one, so an earlier file
                // with this name is fully replaced.
                FileStream myFileStream = new FileStream(NewFileName, System.IO.FileMode.Create);
                // Encoding.Unicode writes UTF-16, and closing the writer in the finally block also
                // closes the underlying file stream.
                Writer = new StreamWriter(myFileStream, Encoding.Unicode);
                Serializer.Serialize(Writer, NewObject);
                TORDARIX_Utility.Log("SetObjectToXML successful");
                return true;
            }
            catch (Exception e)
            {
                TORDARIX_Utility.Log("SetObjectToXML failed: " + e.ToString());
                return false;
            }
            finally
            {
                if (Writer != null) Writer.Close();
            }
        }

        /// <summary>
        /// Callback required by Image.GetThumbnailImage; returning false tells GDI+ not to abort
        /// making the thumbnail.
        /// </summary>
        internal bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Puts the document's stored thumbnail into myPicBox, scaled to the box's width and
        /// height. A document without a thumbnail, or any exception, shows the box's ErrorImage and
        /// returns false.
        /// </summary>
        private bool CreateThumbnail2(string sDocPath, PictureBox myPicBox)
        {
            try
            {
                // The document stays in the shared _apprenticeDocument field after this method
                // returns; it is not closed here.
                _apprenticeDocument = _apprentice.Open(sDocPath);
                if (_apprenticeDocument.Thumbnail == null)
                {
                    myPicBox.Image = myPicBox.ErrorImage;
                    return false;
                }
                stdole.IPictureDisp IpicDisp = (stdole.IPictureDisp)_apprenticeDocument.Thumbnail;

                // The thumbnail handle is wrapped as a metafile so that GDI+ can scale it; the
                // using block disposes the metafile once the scaled image has been made.
                using (Metafile MetaFile = new Metafile(new IntPtr(IpicDisp.Handle), new WmfPlaceableFileHeader()))
                {
                    Image.GetThumbnailImageAbort myCallBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    myPicBox.Image = MetaFile.GetThumbnailImage(myPicBox.Width, myPicBox.Height, myCallBack, System.IntPtr.Zero);
                }
                return true;
            }
            catch (Exception)
            {
                myPicBox.Image = myPicBox.ErrorImage;
                return false;
            }

        }

        /// <summary>
        /// Rebuilds the drawing list from the checked nodes of trvAssembly. The tree must have a
        /// root node, because Nodes[0] is read without a check.
        /// </summary>
        private void RefreshDrawingList()
        {
            lvwDrawings.Items.Clear();
            // The root node is handled here, and its children are handled by AllNodesGetDrawing
            // below, which runs whether or not the root is checked.
            if (trvAssembly.Nodes[0].Checked)
            {
                if (trvAssembly.Nodes[0].Tag != null)
                {
                    // Each node's Tag holds a FileAndReference; its InventorFile is used to
                    // collect every related file reference for that node.
                    foreach (FileAndReference currentFile in GetAllReferencesForCurrentNode(((FileAndReference)trvAssembly.Nodes[0].Tag).InventorFile))
                    {
                        _currentFileAndReference = currentFile;
                        // The duplicate check here compares text exactly, including case, while
                        // ItemExist used for the child nodes ignores case.
                        if (lvwDrawings.Items.OfType<ListViewItem>().Any(d => d.Text == _currentFileAndReference.FileReference))
                        {
                            // do not add drawing/ model twice
                        }
                        else
                        {
                            lvwDrawings.Items.Add(_currentFileAndReference.FileReference);
                            // The row just added is reached as the last item; .idw gets image 6,
                            // .dwg gets image 8, and other extensions keep the default image.
                            if (lvwDrawings.Items[lvwDrawings.Items.Count - 1].Text.ToLower().EndsWith(".idw") == true) lvwDrawings.Items[lvwDrawings.Items.Count - 1].ImageIndex = 6;
                            else if (lvwDrawings.Items[lvwDrawings.Items.Count - 1].Text.ToLower().EndsWith(".dwg") == true) lvwDrawings.Items[lvwDrawings.Items.Count - 1].ImageIndex = 8;
                            lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetsCount);
                            lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetFormat);
                            lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetOrientation);
                            // The Tag keeps the model file path, while the row text shows the
                            // reference.
                            lvwDrawings.Items[lvwDrawings.Items.Count - 1].Tag = _currentFileAndReference.InventorFile;
                        }

                    }
                }
            }

            AllNodesGetDrawing(trvAssembly.Nodes[0].Nodes);
        }

        /// <summary>
        /// Walks the tree depth first and adds a row for each reference of every checked node that
        /// is not already listed. Children are visited even when their parent is unchecked, so a
        /// checked node inside an unchecked branch still adds its files.
        /// </summary>
        private void AllNodesGetDrawing(TreeNodeCollection oNodes)
        {
            foreach (TreeNode currentNode in oNodes)
            {
                if (currentNode.Checked)
                {
                    if (currentNode.Tag != null)
                    {
                        foreach (FileAndReference currentFile in GetAllReferencesForCurrentNode(((FileAndReference)currentNode.Tag).InventorFile))
                        {
                            _currentFileAndReference = currentFile;
                            // ItemExist ignores case, so "A.idw" and "a.IDW" are treated as the
                            // same file and only the first one is listed.
                            if (!ItemExist(lvwDrawings, _currentFileAndReference.FileReference)) // test if the file is already in the listView
                            {
                                lvwDrawings.Items.Add(_currentFileAndReference.FileReference);
                                if (lvwDrawings.Items[lvwDrawings.Items.Count - 1].Text.ToLower().EndsWith(".idw") == true) lvwDrawings.Items[lvwDrawings.Items.Count - 1].ImageIndex = 6;
                                else if (lvwDrawings.Items[lvwDrawings.Items.Count - 1].Text.ToLower().EndsWith(".dwg") == true) lvwDrawings.Items[lvwDrawings.Items.Count - 1].ImageIndex = 8;
                                lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetsCount);
                                lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetFormat);
                                lvwDrawings.Items[lvwDrawings.Items.Count - 1].SubItems.Add(_currentFileAndReference.DrawingSheetOrientation);
                                lvwDrawings.Items[lvwDrawings.Items.Count - 1].Tag = _currentFileAndReference.InventorFile;
                            }

                        }
                    }
                }
                // if the node has subnodes
                AllNodesGetDrawing(currentNode.Nodes);
            }
        }

        /// <summary>
        /// Checks every row in order and returns true when a row's text equals sItem, ignoring
        /// case; an empty list gives false.
        /// </summary>
        private bool ItemExist(ListView argList, string sItem)
        {
            foreach(ListViewItem item in argList.Items)
            {
                if (item.Text.ToLower() == sItem.ToLower()) return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the check mark on every node in the collection and on all nodes below them.
        /// </summary>
        private void CheckAllNodes(TreeNodeCollection oNodes)
        {
            foreach (TreeNode currentNode in oNodes)
            {
                currentNode.Checked = true;
                // if the node has subnodes
                CheckAllNodes(currentNode.Nodes);
            }
        }

        /// <summary>
        /// Clears the check mark on every node in the collection and on all nodes below them.
        /// </summary>
        private void UnCheckAllNodes(TreeNodeCollection oNodes)
        {
            foreach (TreeNode currentNode in oNodes)
            {
                currentNode.Checked = false;
                // if the node has subnodes
                UnCheckAllNodes(currentNode.Nodes);
            }
        }

        /// <summary>
        /// Flips each node's check mark separately, so checked nodes become unchecked and unchecked
        /// nodes become checked at every level.
        /// </summary>
        private void InvertAllNodes(TreeNodeCollection oNodes)
        {
            foreach (TreeNode currentNode in oNodes)
            {
                currentNode.Checked = !currentNode.Checked;
                // if the node has subnodes
                InvertAllNodes(currentNode.Nodes);
            }
        }

        /// <summary>
        /// Switches the main tab control to selectedTabPage and resets that page's inner tab
        /// control to its first page.
        /// </summary>
        private void HandleTabs(TabPage selectedTabPage)
        {
            // Running background work is stopped before the switch; any error from stopping is
            // ignored so that the tab still changes.
            try { StopThreads(); } catch { }

            // The project location state is saved only when leaving the project tab for another
            // tab, and this is checked before the selection changes below.
            if (SelectedTab == tabProject && selectedTabPage != tabProject)
                saveProjectLocationState();

            tabContainer.SelectedTab = selectedTabPage;

            // reset pages
            if (selectedTabPage == tabFolder)
            {
                tabctlFolder.SelectedTab = tabFolder_Source;
                // TabControl_Selected is called directly with made-up event arguments, so the same
                // setup runs as when a user selects the inner page.
                TabControl_Selected(null, new TabControlEventArgs(tabPageFiles, 0, TabControlAction.Selected));
            }
            else if (selectedTabPage == tabProject)
            {
                tabctlProject.SelectedTab = tabProjectSource;
                TabControl_Selected(null, new TabControlEventArgs(tabProjectSource, 0, TabControlAction.Selected));
            }
            else if (selectedTabPage == tabVault)
            {
                tabctlVault.SelectedTab = tabVaultSource;
                TabControl_Selected(null, new TabControlEventArgs(tabVaultSource, 0, TabControlAction.Selected));
            }
            else if (selectedTabPage == tabList)
            {
                tabctlFilelist.SelectedTab = tabFilelistSource;
                TabControl_Selected(null, new TabControlEventArgs(tabFilelistSource, 0, TabControlAction.Selected));
            }
            
            
        }


        /// <summary>
        /// Checks the Inventor drawing and loads it to test 
        /// </summary>
        private bool validateInventorDrawing(string filePath, FX64AutoConverterSettings settings)
        {
            ApprenticeServerDrawingDocument _appR_Drawing = null;

            try
            {
                _appR_Drawing = (ApprenticeServerDrawingDocument)_apprentice.Open(filePath);

                //test filepath length
                if (filePath.Length > settings.iMaxPathCharCount)
                {
                    return false;
                }

                return true;
            }
            catch { return false; }
            finally
            {
                // The drawing is closed in the finally block on every path, including the early
                // return for a path that is too long.
                if (_appR_Drawing != null) _appR_Drawing.Close();
            }
        }
    }
}
