/*
 * Lists the newest job logs from a normal and a failed-jobs folder, and for the selected log shows
 * one report row per exported output of each drawing. The constructor merges both folders' logs
 * and remembers which came from the failed folder. It keeps the newest `limit` logs, preselects
 * one and calls ShowReport, which runs again on every selection change. A click on the first
 * column sorts the list by name and passes the same direction to the owner form. The resend button
 * hands the selected finished Job back to the owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PeldaRix;
using PeldaRixDll;

namespace PeldaRix_JobViewer
{
    /// <summary>
    /// The job report viewer: the newest job logs of the JobLogs and FailedJobs folders, and for
    /// the selected job its drawings, each output file with its status and error info, and the
    /// overall result. A failed job can be sent again; sorting by name keeps the main window's
    /// finished list in the same order.
    /// </summary>
    public class frmMain : Form
    {
        private readonly PeldaRix.frmMain owner;
        /// <summary>
        /// Holds the logs read from the failed-jobs folder. Membership colors their rows red and
        /// enables resending whatever the job's own status is.
        /// </summary>
        private readonly HashSet<JobLog> failedLogs = new HashSet<JobLog>();
        /// <summary>
        /// Starts true, but each column click flips it before sorting, so the first click sorts
        /// ascending by name.
        /// </summary>
        private bool sortDescending = true;
        private readonly bool german = TORDARIX_Utility.Language == "Deutsch";

        private SplitContainer splJobs;
        private ListView lvwJobs;
        private ListView lvwReport;
        private Label labResult;
        private Button cmdSendAgain;
        private Button cmdClose;
        private IContainer components = null;

        public frmMain(string jobLogsFolder, string failedJobsFolder, string jobName, PeldaRix.frmMain owner, int limit)
        {
            this.owner = owner;
            InitializeComponent();
            this.Text = german ? "PeldaRix Jobberichte" : "PeldaRix job reports";
            cmdSendAgain.Text = german ? "Job erneut senden" : "Send job again";
            cmdClose.Text = german ? "Schließen" : "Close";
            lvwJobs.Columns[1].Text = german ? "Datum" : "Date";
            lvwJobs.Columns[2].Text = german ? "Ergebnis" : "Result";
            lvwReport.Columns[0].Text = german ? "Zeichnung" : "Drawing";
            lvwReport.Columns[1].Text = german ? "Ausgabe" : "Output";
            lvwReport.Columns[3].Text = german ? "Fehler" : "Error";

            List<JobLog> logs = new JobLogs(jobLogsFolder).JobCollection;
            foreach (JobLog failed in new JobLogs(failedJobsFolder).JobCollection)
            {
                failedLogs.Add(failed);
                logs.Add(failed);
            }
            // Failed logs are appended after the normal ones, then all are ordered newest first
            // and cut to limit. A limit of 0 or less leaves the list empty.
            foreach (JobLog log in logs.OrderByDescending(l => l.CreationTime).Take(limit))
            {
                // A log without a FinishedJob still gets a row, marked invalid in the result
                // column.
                var item = new ListViewItem(new[] { Path.GetFileNameWithoutExtension(log.JobName), log.CreationTime.ToString("g"),
                    log.FinishedJob == null ? (german ? "ungültig" : "invalid") : log.FinishedJob.JobSuccess.ToString() }) { Tag = log };
                if (failedLogs.Contains(log)) item.ForeColor = Color.Firebrick;
                lvwJobs.Items.Add(item);
            }
            // jobName is compared with the shown text, the file name without extension. With no
            // match the first, newest row is chosen, and with an empty list nothing is selected,
            // so ShowReport clears the report.
            ListViewItem start = lvwJobs.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == jobName)
                ?? lvwJobs.Items.Cast<ListViewItem>().FirstOrDefault();
            if (start != null) start.Selected = true;
            ShowReport();
        }

        private JobLog SelectedLog
        {
            get { return lvwJobs.SelectedItems.Count == 0 ? null : (JobLog)lvwJobs.SelectedItems[0].Tag; }
        }

        private void ShowReport()
        {
            JobLog log = SelectedLog;
            Job job = log == null ? null : log.FinishedJob;
            lvwReport.BeginUpdate();
            lvwReport.Items.Clear();
            if (job != null)
            {
                foreach (InventorFile drawing in job.DrawingFiles.OfType<InventorFile>())
                {
                    string name = Path.GetFileName(drawing.ToString() ?? "");
                    // A drawing with no exported files still gets one row carrying its own file
                    // state, so failures before any export stay visible.
                    if (drawing.ExportedFiles.Count == 0)
                        lvwReport.Items.Add(new ListViewItem(new[] { name, "", drawing.FileState.Status.ToString(), drawing.FileState.ErrorInfo ?? "" }));
                    foreach (FileAndStatus output in drawing.ExportedFiles)
                        lvwReport.Items.Add(new ListViewItem(new[] { name, Path.GetFileName(output.File ?? ""), output.Status.ToString(), output.ErrorInfo ?? "" })
                            { ForeColor = output.Status == SuccessEnum.Success ? Color.DimGray : Color.Firebrick });
                }
            }
            lvwReport.EndUpdate();
            // No selection gives a blank label, an unreadable log gives "invalid", otherwise the
            // label shows the name, success, status and progress.
            labResult.Text = log == null ? "" : job == null ? log.JobName + (german ? ": ungültiges Jobprotokoll" : ": invalid job log")
                : job.JobName + ": " + job.JobSuccess + " (" + job.JobStatus + "), " + job.GetJobProgress();
            // Resending needs a readable job. It is allowed for logs from the failed folder, or
            // for a job whose status is Failed or failedByEx.
            cmdSendAgain.Enabled = job != null && (failedLogs.Contains(log) || job.JobStatus == Job.EnumJobStatus.Failed || job.JobStatus == Job.EnumJobStatus.failedByEx);
        }

        private void lvwJobs_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowReport();
        }

        private void lvwJobs_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Only the Job column sorts; clicks on other columns are ignored.
            if (e.Column != 0) return;
            sortDescending = !sortDescending;
            List<ListViewItem> items = lvwJobs.Items.Cast<ListViewItem>().ToList();
            items = sortDescending ? items.OrderByDescending(i => i.Text).ToList() : items.OrderBy(i => i.Text).ToList();
            lvwJobs.BeginUpdate();
            lvwJobs.Items.Clear();
            lvwJobs.Items.AddRange(items.ToArray());
            lvwJobs.EndUpdate();
            // The owner's finished list is reordered in the same direction so both windows stay in
            // step.
            owner.ReorderFinishedJobs(sortDescending);
        }

        private void cmdSendAgain_Click(object sender, EventArgs e)
        {
            // The stored Job object itself is queued again. Nothing happens without a selected,
            // readable log.
            if (SelectedLog != null && SelectedLog.FinishedJob != null) owner.AddExternalJob(SelectedLog.FinishedJob);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splJobs = new SplitContainer();
            this.lvwJobs = new ListView();
            this.lvwReport = new ListView();
            this.labResult = new Label();
            this.cmdSendAgain = new Button();
            this.cmdClose = new Button();
            this.splJobs.Panel1.SuspendLayout();
            this.splJobs.Panel2.SuspendLayout();
            this.splJobs.SuspendLayout();
            this.SuspendLayout();
            // 
            // splJobs
            // 
            this.splJobs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splJobs.Location = new Point(10, 10);
            this.splJobs.Name = "splJobs";
            this.splJobs.Panel1.Controls.Add(this.lvwJobs);
            this.splJobs.Panel2.Controls.Add(this.lvwReport);
            this.splJobs.Size = new Size(964, 420);
            this.splJobs.SplitterDistance = 400;
            // 
            // lvwJobs
            // 
            this.lvwJobs.Columns.Add("Job", 220);
            this.lvwJobs.Columns.Add("", 110);
            this.lvwJobs.Columns.Add("", 100);
            this.lvwJobs.Dock = DockStyle.Fill;
            this.lvwJobs.FullRowSelect = true;
            this.lvwJobs.HideSelection = false;
            this.lvwJobs.MultiSelect = false;
            this.lvwJobs.Name = "lvwJobs";
            this.lvwJobs.View = View.Details;
            this.lvwJobs.ColumnClick += new ColumnClickEventHandler(this.lvwJobs_ColumnClick);
            this.lvwJobs.SelectedIndexChanged += new EventHandler(this.lvwJobs_SelectedIndexChanged);
            // 
            // lvwReport
            // 
            this.lvwReport.Columns.Add("Drawing", 150);
            this.lvwReport.Columns.Add("Output", 150);
            this.lvwReport.Columns.Add("Status", 90);
            this.lvwReport.Columns.Add("Error", 200);
            this.lvwReport.Dock = DockStyle.Fill;
            this.lvwReport.FullRowSelect = true;
            this.lvwReport.Name = "lvwReport";
            this.lvwReport.View = View.Details;
            // 
            // labResult
            // 
            this.labResult.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labResult.Location = new Point(10, 442);
            this.labResult.Name = "labResult";
            this.labResult.Size = new Size(640, 20);
            // 
            // cmdSendAgain
            // 
            this.cmdSendAgain.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdSendAgain.FlatStyle = FlatStyle.Flat;
            this.cmdSendAgain.Location = new Point(704, 438);
            this.cmdSendAgain.Name = "cmdSendAgain";
            this.cmdSendAgain.Size = new Size(160, 26);
            this.cmdSendAgain.Click += new EventHandler(this.cmdSendAgain_Click);
            // 
            // cmdClose
            // 
            this.cmdClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdClose.DialogResult = DialogResult.Cancel;
            this.cmdClose.FlatStyle = FlatStyle.Flat;
            this.cmdClose.Location = new Point(889, 438);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new Size(85, 26);
            // 
            // frmMain
            // 
            this.BackColor = Color.White;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new Size(984, 474);
            this.Controls.Add(this.splJobs);
            this.Controls.Add(this.labResult);
            this.Controls.Add(this.cmdSendAgain);
            this.Controls.Add(this.cmdClose);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.Name = "frmMain";
            this.splJobs.Panel1.ResumeLayout(false);
            this.splJobs.Panel2.ResumeLayout(false);
            this.splJobs.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
