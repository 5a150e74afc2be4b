/*
 * Turns the main window's selection into a Job and writes it as XML into the job server's exchange
 * folder. cmdNext_Click moves through the pages of the active tab and calls SendJob from the last
 * page. SendJob checks the outputs and the printer configuration, makes sure a server runs
 * (StartServerOnDemand) and that its job directory can be reached (CheckServerJobDir). It then
 * fills oNewJob from the XML settings and the controls, collects and validates the drawings, and
 * passes the job to SendNewJob. Every failed check returns early without sending.
 * _converterSettings, _targetFolder and oNewJob are overwritten on each run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using TORDARIX_Explorer;
using PeldaRixDll;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using File = System.IO.File;
using System.Xml.Serialization;
namespace PeldaRix
{
    public partial class frmMain : Form
    {
        #region Job Execution Logik

        /// <summary>
        /// UseClientSettings true takes the output formats from the check boxes and shows the
        /// invalid-drawings dialog; false switches on PDF alone and leaves invalid drawings out
        /// without a word. A non-null UseFileList replaces the UI selection as the source of
        /// drawings.
        /// </summary>
        private void SendJob(bool UseClientSettings, List<string> UseFileList)
        {
            // Each check box in pnlConfig is one output. With none checked the job would produce
            // nothing, so the user is told and nothing else runs.
            if (pnlConfig.Controls.OfType<CheckBox>().FirstOrDefault(item => item.Checked) == null)
            {
                var cap = "";
                // German text is chosen only when Language is exactly "Deutsch"; every other value
                // gives English. The same test is used for every message below.
                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    cap = ("Sie haben keinen Drucker oder Konverter ausgewählt. Bitte wählen Sie eine oder mehrere der Optionen in der 'Ausgabe' Liste links in diesem Dialogfenster.");
                }
                else
                {
                    cap = ("You did not specify a printer or converter for this job.Please select one (or more) of the 'output' options on the left side of this dialog window before you start the job.");
                }
                MessageBox.Show(cap, "PeldaRix",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            else
            {
                // The configuration XML next to the executable is read again on every send, so
                // changes saved by the configuration program since the last job take effect here.
                _converterSettings =
                    FX64Serialization.readXML<FX64AutoConverterSettings>(Path.GetDirectoryName(_assembly.Location) +
                                                                         "\\PeldaRixConfiguration.xml");
                // Printing needs a current plotter configuration. Yes opens the configuration
                // program with the argument "tabPrinter"; both answers end this send, so the user
                // has to send again afterwards.
                if (chkPrinter.Checked && _converterSettings.PlotterSettings.Configurations.CurrentConfiguration == null)
                {
                    var cap = "";
                    if (TORDARIX_Utility.Language == "Deutsch")
                    {
                        cap = "Sie haben noch keine Druckerkonfiguration erstellt. Ohne Druckerkonfiguration kann PeldaRix nicht Drucken. Möchten Sie jetzt Ihre Druckerkonfiguration definieren?";
                    }

                    else
                    {
                        cap = "You didn't define a printer configuration yet. PeldaRix needs a printer configuration to print. Do you want to define the configuration now?";
                    }
                    var q = MessageBox.Show(cap, "PeldaRix", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (q == DialogResult.Yes)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "PeldaRixConfiguration.exe"), "tabPrinter"));
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // Refresh paints the progress bar at once, because the rest of SendJob
                        // runs on the UI thread and blocks painting until it returns.
                        progressJobStarting.Visible = true;
                        Refresh();


                        // JobStarting starts on its own thread before the server checks below, and
                        // SendJob never waits for it.
                        tJobStarting = new Thread(JobStarting);
                        tJobStarting.Start();
                        try
                        {
                            // If servers are listed but none is selected, the job has no target.
                            // An empty list passes this check, because StartServerOnDemand then
                            // tries to start a local server.
                            if (lvwServer.SelectedItems.Count == 0 && lvwServer.Items.Count > 0)
                            {
                                MessageBox.Show(_myLanguage.GetString("MsgSelectServer"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                TORDARIX_Utility.Log("lvwServer.SelectedItems.Count == 0 && lvwServer.Items.Count > 0");
                                return;
                            }
                        }
                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log("try{if (lvwServer.SelectedItems.Count == 0 && lvwServer.Items.Count > 0)}  :" + exception.ToString());
                        }
                        // False means no server is available, and the user has already been told.
                        if (!StartServerOnDemand(UseClientSettings))
                        {
                            return;
                        }

                        // The job name also becomes the target subfolder and the file name of the
                        // job XML.
                        var jobName = Job.GetJobName(DateTime.Now, _assemblyFile);

                        try
                        {
                            // An empty DefaultConverterTarget means the user's Documents folder.
                            // The job name is always appended as a subfolder, so target D:\Out and
                            // job J give D:\Out\J\.
                            if (_converterSettings.DefaultConverterTarget == "")
                            {
                                _targetFolder =
                                    Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            else
                            {
                                _targetFolder = _converterSettings.DefaultConverterTarget;
                            }

                            autoShutDown = _converterSettings.AutoShutdownServerAfterJob;
                            useSubfolder = _converterSettings.CreateJobSubFolder;
                            _targetFolder = _targetFolder + "\\" + jobName + "\\";
                            oNewJob = new Job { JobName = jobName };
                            // Only the Vault tab sets a job type here; all other tabs keep the Job
                            // default.
                            if (SelectedTab == tabVault)
                            {
                                oNewJob.JobType = Job.EnumJobType.VaultJob;
                            }
                            // RunUpdateCommand from the settings decides whether drawings are
                            // refreshed before output.
                            oNewJob.ForceRefreshing = _converterSettings.RunUpdateCommand;
                        }

                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log("_targetFolder = txtTargetFolder.Text;... : " + exception.ToString());
                        }
                        try
                        {
                            // The selected server row's tooltip holds its job directory. With no
                            // selection the index throws, only a log line is written, and
                            // ServerJobDirectory keeps whatever value oNewJob already had.
                            oNewJob.ServerJobDirectory = lvwServer.SelectedItems[0].ToolTipText;
                        }
                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log(
                                "oJob.ServerJobDirectory = lvwServer.SelectedItems[0].ToolTipText; : " +
                                exception.ToString());
                        }

                        // This returns false only when the user does not confirm the no-access
                        // dialog.
                        if (!CheckServerJobDir(oNewJob))
                        {
                            return;
                        }

                        oNewJob.DeleteTemporaryVaultDownloads = _converterSettings.DeleteTemporaryVaultDownloads;
                        oNewJob.DownloadVaultfilesToWorkspace = _converterSettings.DownloadVaultfilesToWorkspace;

                        // The target directory is the job subfolder built above, so it ends with a
                        // backslash.
                        oNewJob.TargetDirectory = _targetFolder;
                        try
                        {
                            // The printer configuration is copied into the job here; if it is
                            // missing at this point, the job stops with a request to activate one.
                            if (chkPrinter.Checked)
                            {
                                if (_converterSettings.PlotterSettings.Configurations.CurrentConfiguration != null)
                                {
                                    oNewJob.Printer.Configurations.CurrentConfiguration = _converterSettings.PlotterSettings.Configurations.CurrentConfiguration;
                                }
                                else
                                {
                                    MessageBox.Show(_myLanguage.GetString("MsgActivatePrinterConfig"), _myLanguage.GetString("PlotCaption"),
                                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log("if (_configurations.Activated)... : " + exception.ToString());
                        }
                        // sInvalidFile is reused for each file as it is checked, while
                        // lInvalidFiles collects every path that is rejected.
                        var sInvalidFile = string.Empty;
                        var lInvalidFiles = new List<string>();

                        // Every job in the trial version gets a fixed red watermark, and the
                        // user's watermark settings are ignored.
                        if (TORDARIX_Utility.bIsTrial)
                        {
                            oNewJob.PrintWatermark = true;

                            oNewJob.WaterMarkDefinition =
                                new TORDARIX_WatermarkDefinition(System.Drawing.Color.Red, 15f, new[] { "PeldaRix 2022 Trial" }, false, false, 1f, 0f);
                        }
                        else
                        {
                            oNewJob.PrintWatermark = _converterSettings.WatermarkActivated;
                            if (_converterSettings.WatermarkActivated && _converterSettings.Watermark != null)
                            {
                                oNewJob.WaterMarkDefinition = _converterSettings.Watermark;

                                // A prompted watermark asks for its values now, and cancelling the
                                // prompt cancels the job.
                                if (_converterSettings.Watermark.WatermarkType == TORDARIX_WatermarkDefinition.WatermarkTypeEnum.PromptedValue)
                                {
                                    if (!PromptWatermarkVariables(_converterSettings.Watermark))
                                    {
                                        return;
                                    }

                                }

                                oNewJob.WaterMarkDefinition.AssemblyDocument = _assemblyFile;
                                oNewJob.WaterMarkDefinition.VaultParentAssemblyID = _vaultAssemblyFileID;

                                //verifying if the update quantity per BOM function was activated for the job but the job is not project or vault based!
                                if (SelectedTab != tabProject && SelectedTab != tabVault && oNewJob.WaterMarkDefinition.WatermarkType == TORDARIX_WatermarkDefinition.WatermarkTypeEnum.BomQuantity && oNewJob.PrintWatermark)
                                {
                                    DialogResult response = MessageBox.Show("The BOM quantity watermark you selected is only available for project oriented or vault oriented plot jobs. " + Environment.NewLine + Environment.NewLine + " Click 'OK' to start the job and ignore the watermark setting or 'cancel' to interrupt the job.", "PeldaRix- Watermark", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                    if (response == DialogResult.Cancel) { return; }
                                    oNewJob.PrintWatermark = false;
                                }

                            }

                        }


                        try
                        {
                            // Drawings come from one of three sources: UseFileList when it is
                            // given, the folder explorer's selection on the folder tab, or the
                            // checked rows of lvwDrawings on every other tab.
                            if (UseFileList == null)
                            {
                                if (tabContainer.SelectedTab == tabFolder)
                                {
                                    //verifying if the job is not a DEMO job, otherwise only process a max number of assemby filles
                                    var i = 0;
                                    // i counts the drawings added, not the files looked at, so
                                    // invalid files don't use up the trial's allowance.
                                    foreach (var file in ctlFolderExplorer.SelectedFiles)
                                    {
                                        try
                                        {
                                            // sInvalidFile gets the UNC form of the full path. If
                                            // conversion fails, the original path goes to the
                                            // invalid list and "" marks the file as skipped.
                                            sInvalidFile = _fx64Path.GetUNCPath(Path.GetDirectoryName(file) + "\\" + Path.GetFileName(file));
                                        }
                                        catch
                                        {
                                            lInvalidFiles.Add(file);
                                            sInvalidFile = "";
                                        }
                                        if (sInvalidFile != "")
                                        {
                                            if (validateInventorDrawing(sInvalidFile, _converterSettings))
                                            {
                                                // The check runs before each add, so with i starting
                                                // at 0 the first four valid drawings are added and
                                                // the fifth shows the notice and ends the loop.
                                                // Files after it are neither added nor listed as
                                                // invalid.
                                                if (TORDARIX_Utility.bIsTrial && (i > 3))
                                                {

                                                    if (TORDARIX_Utility.Language == "Deutsch")
                                                    {
                                                        MessageBox.Show(
                                                            "In der Demoversion werden nur die ersten 4 selektierten Zeichnungen konvertiert!",
                                                            "PeldaRix Demoversion",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show(
                                                            "The trial version of the program only converts the first 4 selected drawing files!",
                                                            "PeldaRix Trial",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                    }
                                                    break;
                                                }
                                                oNewJob.DrawingFiles.Add(
                                                    new InventorFile(sInvalidFile, _converterSettings.NumberOfCopies));
                                                i++;
                                            }
                                            else
                                            {
                                                lInvalidFiles.Add(sInvalidFile);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Only checked rows count; unchecked rows are ignored without
                                    // being listed as invalid.
                                    foreach (ListViewItem item in lvwDrawings.Items)
                                    {
                                        if (item.Checked)
                                        {
                                            if (SelectedTab == tabVault)
                                            {
                                                // On the Vault tab each row's Tag is a VaultFile,
                                                // and the configured copy count is set on it before
                                                // it is added.
                                                var vf = (VaultFile)item.Tag;

                                                vf.NumberOfCopies = _converterSettings.NumberOfCopies;
                                                // When bCheckForCheckedOutVaultFiles is set, each
                                                // file is fetched again from the server by
                                                // DrawingFileID, one call per checked row. A
                                                // checked-out file goes to the invalid list under
                                                // its name instead of into the job.
                                                if (bCheckForCheckedOutVaultFiles)
                                                {
                                                    Autodesk.Connectivity.WebServices.File checkedoutCheck = Vault.con.WebServiceManager.DocumentService.GetFileById(vf.DrawingFileID);
                                                    if (checkedoutCheck.CheckedOut && bCheckForCheckedOutVaultFiles)
                                                    {
                                                        lInvalidFiles.Add(checkedoutCheck.Name);
                                                    }
                                                    else
                                                    {
                                                        oNewJob.DrawingFiles.Add(vf);
                                                    }
                                                }
                                                else
                                                {
                                                    oNewJob.DrawingFiles.Add(vf);
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // Unlike on the folder tab, only the directory is
                                                    // converted to UNC and the file name is appended
                                                    // afterwards.
                                                    sInvalidFile = _fx64Path.GetUNCPath(Path.GetDirectoryName(item.SubItems[0].Text)) + "\\" + Path.GetFileName(item.SubItems[0].Text);
                                                }
                                                catch
                                                {
                                                    lInvalidFiles.Add(item.SubItems[0].Text);
                                                    sInvalidFile = "";
                                                }

                                                if (sInvalidFile != "")
                                                {
                                                    if (validateInventorDrawing(sInvalidFile, _converterSettings) == true)
                                                    {
                                                        oNewJob.DrawingFiles.Add(
                                                            new InventorFile(sInvalidFile,
                                                                             _converterSettings.NumberOfCopies));
                                                    }
                                                    else
                                                    {
                                                        lInvalidFiles.Add(sInvalidFile);
                                                    }


                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Files from UseFileList are validated as given, without UNC
                                // conversion, and always get one copy instead of the configured
                                // NumberOfCopies.
                                foreach (var file in UseFileList)
                                {
                                    if (validateInventorDrawing(file, _converterSettings) == true)
                                    {
                                        oNewJob.DrawingFiles.Add(new InventorFile(file, 1));
                                    }
                                    else
                                    {
                                        lInvalidFiles.Add(file);
                                    }
                                }
                            }

                            // Invalid drawings are shown only with client settings. The OK button
                            // goes on without them; the cancel button or closing the dialog drops
                            // the job.
                            if (lInvalidFiles.Count > 0 && UseClientSettings)
                            {
                                var msg = "";
                                if (SelectedTab == tabVault)
                                {
                                    msg = _myLanguage.GetString("msgInvalidVaultFiles");
                                }
                                else
                                {
                                    msg = _myLanguage.GetString("msgInvalidFiles");
                                }
                                var frm = new frmInvalidDrawings(msg, _myLanguage.GetString("cmdIgnoreAndProceed"),
                                                                 _myLanguage.GetString("cmdCancelJob"), _myLanguage.GetString("tabPageFiles"),
                                                                 lInvalidFiles);
                                if (frm.ShowDialog(this) == DialogResult.Cancel)
                                {
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while collecting drawings ends the send with a log entry
                            // and no message.
                            var exceptionMessage = ex;
                            TORDARIX_Utility.Log(exceptionMessage.ToString());
                            return;
                        }


                        try
                        {
                            // Sorting by sheet size and alphabetical sorting come from the
                            // settings, and the printer is switched on only when its check box is
                            // checked.
                            if (chkPrinter.Checked)
                            {
                                oNewJob.Printer.Activated = true;
                                oNewJob.Printer.SortDrawingsBySheetsize = _converterSettings.OrderDrawingsBySheetsize;
                                oNewJob.Printer.SortDrawingsAlphabetic = _converterSettings.OrderDrawingsAlphabetically;
                                oNewJob.Printer.Configurations.CurrentConfiguration = _converterSettings.PlotterSettings.Configurations.CurrentConfiguration;
                            }
                            oNewJob.CheckInConvertedFilesInVault = _converterSettings.CheckInConvertedFilesInVault;
                            // With client settings, each format's settings come from the XML and
                            // each format is switched on by its own check box.
                            if (UseClientSettings)
                            {

                                oNewJob.DWGSettings = _converterSettings.DwgSettings;
                                oNewJob.DWGSettings.Activated = chkDWG.Checked;

                                oNewJob.DWFSettings = _converterSettings.DwfSettings;
                                oNewJob.DWFSettings.Activated = chkDWF.Checked;

                                oNewJob.DXFSettings = _converterSettings.DxfSettings;
                                // For one special-case value the DXF export needs a custom save
                                // path. The default path, the drawing's own path or an empty
                                // custom path stops the job before any file is written.
                                oNewJob.DXFSettings.SpecialCase = sSpecialCase;
                                if (sSpecialCase == "AlneviaUndVogel")
                                {
                                    if (oNewJob.DXFSettings.UseDefaultSavePath == true || oNewJob.DXFSettings.SaveInDrawingPath == true || oNewJob.DXFSettings.CustomSavePath == "")
                                    {
                                        MessageBox.Show(this, "Für die DXF Export Sonderbehandlung für Nordwerk muss in der Konfiguration für DXF Export ein benutzerdefinierter Speicherpfad angegeben werden! Vorgang abgebrochen.", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }
                                }

                                oNewJob.DXFSettings.Activated = chkDXF.Checked;

                                oNewJob.PDFSettings = _converterSettings.PdfSettings;
                                oNewJob.PDFSettings.Activated = chkPDF.Checked;

                                oNewJob.TIFFSettings = _converterSettings.TiffSettings;
                                oNewJob.TIFFSettings.Activated = chkTIFF.Checked;

                                oNewJob.JPEGSettings = _converterSettings.JpegSettings;
                                oNewJob.JPEGSettings.Activated = chkJPEG.Checked;

                                oNewJob.CADSettings = _converterSettings.CadSettings;
                                oNewJob.CADSettings.Activated = chkCAD.Checked;

                                oNewJob.FileNameSchema = _converterSettings.FileNameSchema;
                                oNewJob.NamingRule = _converterSettings.NamingRule;
                                oNewJob.PrintTimeStamp = _converterSettings.PrintTimeStamp;
                            }
                            else
                            {
                                // Without client settings only PDF is produced, and PrintToFile is
                                // turned off.
                                oNewJob.DWGSettings = _converterSettings.DwgSettings;
                                oNewJob.DWGSettings.Activated = false;

                                oNewJob.DWFSettings = _converterSettings.DwfSettings;
                                oNewJob.DWFSettings.Activated = false;

                                oNewJob.DXFSettings = _converterSettings.DxfSettings;
                                oNewJob.DXFSettings.Activated = false;

                                oNewJob.PDFSettings = _converterSettings.PdfSettings;
                                oNewJob.PDFSettings.Activated = true;

                                oNewJob.TIFFSettings = _converterSettings.TiffSettings;
                                oNewJob.TIFFSettings.Activated = false;

                                oNewJob.JPEGSettings = _converterSettings.JpegSettings;
                                oNewJob.JPEGSettings.Activated = false;

                                oNewJob.CADSettings = _converterSettings.CadSettings;
                                oNewJob.CADSettings.Activated = false;

                                oNewJob.FileNameSchema = _converterSettings.FileNameSchema;
                                oNewJob.NamingRule = _converterSettings.NamingRule;
                                oNewJob.PrintTimeStamp = _converterSettings.PrintTimeStamp;
                                oNewJob.PrintToFile = false;
                            }

                            // The job is marked to run at once and stamped with the current time.
                            oNewJob.Immediately = true;
                            oNewJob.ExecutionDate = DateTime.Now;
                        }
                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log("set Converter settings: " + exception.ToString());
                        }
                        if (SelectedTab == tabProject)
                        {
                            // The project path is the second column of the selected project row.
                            // With no selection this throws into the outer handler, which only
                            // logs.
                            oNewJob.SelectedProjectPath = lvwProjects.SelectedItems[0].SubItems[1].Text;
                            var inventor = TORDARIX_Utility.GetRunningInventor();
                            if (inventor != null)
                            {

                                // The paths are compared with the running Inventor's project file
                                // without case. A mismatch with open documents asks before going
                                // on, because the job switches the project and closes them; with
                                // no running instance or no open documents nothing is asked.
                                if (oNewJob.SelectedProjectPath.ToLower() != inventor.FileLocations.FileLocationsFile.ToLower())
                                {
                                    if (inventor.Documents.Count > 0)
                                    {
                                        var result = "";
                                        if (TORDARIX_Utility.Language == "Deutsch")
                                        {
                                            result =
                                            "Das aktuelle Projekt in Inventor stimmt nicht mit dem ausgewählten Projekt im PeldaRix Client überein! Plot muss das aktive Projekt in Inventor ändern und dazu müssen alle offenen Dokumente geschlossen werden." + Environment.NewLine + Environment.NewLine +
                                                "Soll Plot fortfahren und alle offenen Dokumente schließen? (nicht gespeicherter Fortschritt kann dabei verloren gehen!). Wählen Sie 'Nein' wenn Sie die offenen Dokumente zuerst speichern und manuell schließen möchten. Sie können den Job danach abschicken.";
                                        }
                                        else
                                        {
                                            result = "The active project in Inventor doesn't match the selected project in PeldaRix Client! Plot must change the active Project in Inventor. This requires all open documents to be closed." + Environment.NewLine + Environment.NewLine +
                                                "Continue and close all open documents? (unsaved progress may be lost!). Select 'no' if you want to save the documents and close them manually. You can send the job afterwards.";
                                        }
                                        if (MessageBox.Show(this, result, "PeldaRix", MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Warning) == DialogResult.No)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Jobs from other tabs carry an empty project path.
                            oNewJob.SelectedProjectPath = "";
                        }
                        try
                        {
                            // -1 is the value used when restarting after a count is not enabled;
                            // otherwise RestartCount is passed on.
                            if (_converterSettings.RestartInventorAfterCountReached)
                            {
                                oNewJob.RestartLimit = _converterSettings.RestartCount;
                            }
                            else
                            {
                                oNewJob.RestartLimit = -1;
                            }
                        }
                        catch (Exception exception)
                        {
                            TORDARIX_Utility.Log("Autorestart : " + exception.ToString());
                        }
                        try
                        {
                            if (SelectedTab == tabVault)
                            {
                                // Vault jobs carry the login. User name and password go through
                                // FX64SimpleEncryption.EncryptMessage before they are stored;
                                // server and vault names are taken as shown in the combo boxes.
                                oNewJob.VaultAccess.Password = FX64SimpleEncryption.EncryptMessage(txtPassword.Text, "a");
                                oNewJob.VaultAccess.ServerAdress = cmbServer.Text;
                                oNewJob.VaultAccess.UserName = FX64SimpleEncryption.EncryptMessage(txtUser.Text, "a");
                                oNewJob.VaultAccess.Vault = cmbVault.Text;
                                oNewJob.VaultAccess.WindowsAuthentication = chkWinAuth.Checked;
                                oNewJob.CreatedFromVaultJob = true;
                            }
                            // SendNewJob handles its own exceptions, so the handler below sees
                            // failures from the VaultAccess lines above.
                            SendNewJob(oNewJob);
                        }
                        catch (Exception exception)
                        {
                            var exceptionMessage = exception;
                            // If showing the long message fails, the shorter localized
                            // MsgSelectServer text is shown instead; both paths log the first
                            // exception.
                            try
                            {
                                if (TORDARIX_Utility.Language == "Deutsch")
                                {
                                    MessageBox.Show("PeldaRix Client hat keinen Job Server gefunden!" + Environment.NewLine + "Stellen Sie sicher dass in der Liste mindestens ein Server aufgeführt und ausgewählt ist." + Environment.NewLine + " Ist dies nicht der Fall dann versuchen Sie den Server manuell zu starten oder verwenden Sie die Option 'lokalen Server automatisch starten' wenn der Server auf dem gleichen Rechner läuft." + Environment.NewLine + Environment.NewLine + "Wenn der Server läuft aber nicht in der Liste auftaucht stellen Sie sicher das der Server über eine gültige Lizenz verfügt und das diese auch verwendet wird (ohne gültige Lizenz läuft der Server in einem lokalen modus und reagiert nur auf Konvertierungsbefehle aus der Plot Toolbar in Inventor)", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    MessageBox.Show("PeldaRix Client couldn't connect with a Job Server!" + Environment.NewLine + " Make sure that the Server list is not empty and at least one of the items is selected." + Environment.NewLine + "If the list is empty, try to start the job server manually (or use the option 'start local server automatically' if the server runs on the same machine as the client)." + Environment.NewLine + Environment.NewLine + "If the Server is running but doesn't show in the list, verify that the licence for the server is valid and that the server uses this licence (without a valid licence the server will still run in a local mode, handling the direct converting jobs from the Plot toolbar in Inventor)", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                TORDARIX_Utility.Log("Exception: " + exceptionMessage.ToString());
                                return;
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(_myLanguage.GetString("MsgSelectServer"), _myLanguage.GetString("PlotCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                TORDARIX_Utility.Log("Exception: " + exceptionMessage.ToString());
                                TORDARIX_Utility.Log("Exception2: " + e.ToString());
                                return;
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // Anything not handled above is only logged, with no message to the user.
                        var exceptionMessage = ex;
                        TORDARIX_Utility.Log(exceptionMessage.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the job may go on: at once when no watermark line contains
        /// "&lt;prompt&gt;" in any case, and otherwise only after the prompt dialog is confirmed,
        /// whose result then replaces WatermarkDef.Text.
        /// </summary>
        private bool PromptWatermarkVariables(TORDARIX_WatermarkDefinition WatermarkDef)
        {
            if (!WatermarkDef.Text.Any(text => text.ToLower().Contains("<prompt>")))
            {
                return true;
            }
            else
            {
                var PromptedCategories = new List<Tuple<int, List<string>>>();

                // Each text line gets a list with one piece per marker, each piece running up to
                // and including its marker. Lines without a marker are added with an empty list,
                // so the indexes match Text.
                for (var textInstance = 0; textInstance < WatermarkDef.Text.Length; textInstance++)
                {
                    var ListOfPromptedItems = new List<string>();
                    var propertiesFromLabelText = WatermarkDef.Text[textInstance];

                    var indexOfPrompt = propertiesFromLabelText.ToLower().IndexOf("<prompt>");


                    while (indexOfPrompt != -1)
                    {
                        // 8 is the length of "<prompt>". For "Part <prompt> Rev <prompt> x" the
                        // pieces are "Part <prompt>" and " Rev <prompt>", and the trailing " x" is
                        // not listed.
                        ListOfPromptedItems.Add(propertiesFromLabelText.Substring(0, indexOfPrompt + 8));
                        propertiesFromLabelText = propertiesFromLabelText.Substring(indexOfPrompt + 8);
                        indexOfPrompt = propertiesFromLabelText.ToLower().IndexOf("<prompt>");
                    }
                    PromptedCategories.Add(new Tuple<int, List<string>>(textInstance, ListOfPromptedItems));
                }
                var promptWindow = new frmPromptVars(PromptedCategories, WatermarkDef);

                if (promptWindow.ShowDialog() == DialogResult.OK)
                {
                    WatermarkDef.Text = promptWindow.result;
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Returns true when the job may go on. A start is tried when the list is empty, or when
        /// the selected server is this host and is either marked "Down" or marked "Online" with no
        /// FX64JobServer process running; a selected remote server is used as listed.
        /// </summary>
        private bool StartServerOnDemand(bool UseClientSettings)
        {
            // SelectedItems[0] is reached only when the list has items, and SendJob has already
            // returned in that case unless a row is selected.
            if (lvwServer.Items.Count == 0 || (lvwServer.SelectedItems[0].SubItems[0].Text == Dns.GetHostName() && lvwServer.SelectedItems[0].SubItems[1].Text == "Down") || (lvwServer.SelectedItems[0].SubItems[0].Text == Dns.GetHostName() && lvwServer.SelectedItems[0].SubItems[1].Text == "Online" && Process.GetProcessesByName("FX64JobServer").Length == 0))
            {
                try
                {
                    // A start is allowed when AutoStartLocalServer is set or when SendJob runs
                    // without client settings; otherwise the user is told to start a server.
                    if (_converterSettings.AutoStartLocalServer || !UseClientSettings)
                    {
                        Process.Start(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "FX64JobServer.exe"));


                        //wait up to 20 seconds for the server to start.
                        var iTries = 20;
                        // Polls once a second, at most 20 times, until a selected server is not
                        // "Down" and, if local, has a running process. readMessageFile gets the
                        // server's status file on each pass, and the sleep blocks the window
                        // meanwhile. Ready after 3 passes leaves iTries at 17 and returns true; 20
                        // passes leave 0 and report failure.
                        while ((lvwServer.Items.Count == 0 || lvwServer.SelectedItems[0].SubItems[1].Text == "Down" || (lvwServer.SelectedItems[0].SubItems[0].Text == Dns.GetHostName() && Process.GetProcessesByName("FX64JobServer").Length == 0)) && iTries > 0)
                        {
                            Thread.Sleep(1000);
                            readMessageFile(Path.Combine(_serverExchangeFolder, "Status\\MessageFile.txt"));
                            iTries--;
                        }
                        if (iTries > 0)
                        {
                            return true;
                        }
                        else
                        {
                            if (TORDARIX_Utility.Language == "Deutsch")
                            {
                                MessageBox.Show("PeldaRix konnte den lokalen Job Server nicht starten. Falls der Server bereits läuft, beenden Sie ihn und starten Sie ihn erneut.", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                MessageBox.Show("PeldaRix failed to start the local Job Server. If the server is alread running, shut it down and restart it manually.", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            return false;
                        }

                    }
                    else
                    {
                        if (TORDARIX_Utility.Language == "Deutsch")
                        {
                            MessageBox.Show("PeldaRix Client hat keinen Job Server gefunden!" + Environment.NewLine + "Stellen Sie sicher dass in der Liste mindestens ein Server aufgeführt und ausgewählt ist." + Environment.NewLine + " Ist dies nicht der Fall dann versuchen Sie den Server manuell zu starten oder verwenden Sie die Option 'lokalen Server automatisch starten' wenn der Server auf dem gleichen Rechner läuft.", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("PeldaRix Client couldn't connect with a Job Server!" + Environment.NewLine + " Make sure that the Server list is not empty and at least one of the items is selected." + Environment.NewLine + "If the list is empty, try to start the job server manually (or use the option 'start local server automatically' if the server runs on the same machine as the client).", "PeldaRix", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // An exception while starting or waiting is swallowed, and the method falls
                    // through to true, so the send goes on.
                    var exceptionMessage = ex;
                }
            }
            return true;
        }

        private void SendNewJob(Job NewJob)
        {
            var isOk = false;
            var sDestination = "";
            try
            {
                // The job file is <JobName>.xml in the IncomingJobs folder under
                // _serverExchangeFolder; SetObjectToXML reports with its return value whether it
                // was written.
                sDestination = Path.Combine(_serverExchangeFolder, "IncomingJobs\\") + NewJob.JobName + ".xml";
                isOk = SetObjectToXML(sDestination, NewJob);
                if (!isOk)
                {
                    MessageBox.Show(
                        string.Format(
                            _myLanguage.GetString("MsgCouldNotWriteXML") + Environment.NewLine + "{0}",
                            Path.Combine(_serverExchangeFolder, "IncomingJobs\\")), _myLanguage.GetString("PlotCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    TORDARIX_Utility.Log("SetObjectToXML failed; Savepath: "+(sDestination));
                }

                // Only a job that reached the server is followed.
                if (isOk) oUnfinishedJobs.Add(NewJob);

            }
            catch (Exception er)
            {
                // Any exception is shown as its full text and the job is not added to
                // oUnfinishedJobs.
                MessageBox.Show(er.ToString());
            }
        }

        /// <summary>
        /// Returns false only when the user does not confirm frmNoAccess. A remote server's job
        /// directory must start with \\ and exist as seen from this machine: "C:\Jobs" always
        /// brings up the dialog, while "\\srv\jobs" does so only when the share can't be reached.
        /// </summary>
        private bool CheckServerJobDir(Job NewJob)
        {
            try
            {
                // A server whose row text equals the host name exactly, with case, counts as
                // local, and its directory is not checked.
                if (Dns.GetHostName() != lvwServer.SelectedItems[0].Text)
                {
                    if (!NewJob.ServerJobDirectory.StartsWith(@"\\"))
                    {
                        var frm = new frmNoAccess(NewJob.ServerJobDirectory, lvwServer.SelectedItems[0].Text);
                        if (frm.ShowDialog() != DialogResult.OK)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(NewJob.ServerJobDirectory))
                        {
                            var frm = new frmNoAccess(NewJob.ServerJobDirectory, lvwServer.SelectedItems[0].Text);
                            if (frm.ShowDialog() != DialogResult.OK)
                            {
                                return false;
                            }
                        }

                    }
                }
            }


            catch (Exception)
            {
                // A failure while checking, such as no selected server, is handled like an
                // unreachable directory.
                var frm = new frmNoAccess(NewJob.ServerJobDirectory, lvwServer.SelectedItems[0].Text);
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    TORDARIX_Utility.Log("NoAccess Form Shown");
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Works as the wizard's Next button. On the Project, Vault and List tabs, pages 0 and 1
        /// step forward and any later page sends the job; the Folder tab steps forward only from
        /// page 0. Sending always uses client settings and the UI selection.
        /// </summary>
        private void cmdNext_Click(object sender, EventArgs e)
        {
            switch (SelectedTab.Name)
            {
                case "tabProject":
                    if (tabctlProject.SelectedIndex == 0 || tabctlProject.SelectedIndex == 1)
                    {
                        tabctlProject.SelectedIndex = tabctlProject.SelectedIndex + 1;
                    }
                    else
                    {
                        SendJob(true, null);
                    }
                    break;
                case "tabVault":
                    if (tabctlVault.SelectedIndex == 0 || tabctlVault.SelectedIndex == 1)
                    {
                        tabctlVault.SelectedIndex = tabctlVault.SelectedIndex + 1;
                    }
                    else
                    {
                        SendJob(true, null);
                    }
                    break;
                case "tabFolder":
                    if (tabctlFolder.SelectedIndex == 0)
                    {
                        tabctlFolder.SelectedIndex = tabctlFolder.SelectedIndex + 1;
                    }
                    else
                    {
                        SendJob(true, null);
                    }
                    break;
                case "tabList":
                    if (tabctlFilelist.SelectedIndex == 0 || tabctlFilelist.SelectedIndex == 1)
                    {
                        tabctlFilelist.SelectedIndex = tabctlFilelist.SelectedIndex + 1;
                    }
                    else
                    {
                        SendJob(true, null);
                    }
                    break;
            }
        }
        #endregion
    }
}
