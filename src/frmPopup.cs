/*
 * Borderless, topmost notification popup that reports a finished job. The constructor places it at
 * the bottom right of the working area of the main form's screen, stacking it above popups that
 * are already open and moving to a new column once a column is full. When shown, it fades in and
 * starts a timer whose tick closes it. A click on its link opens the folders of the job's files in
 * Explorer, asking first when there are more than five.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PeldaRix
{
    public class frmPopup : Form
    {
        /// <summary>
        /// Paths whose containing directories are opened on click; each entry is passed through
        /// Path.GetDirectoryName.
        /// </summary>
        List<string> allTargetFolders; 

        private LinkLabel labLink;
        private Timer ctlTimer;
        private Label labStatus;
        public PictureBox picStatus;
        private IContainer components = null;

        public frmPopup(List<string> allTargetFolders, Form mainform)
        {
            InitializeComponent();

            this.allTargetFolders = allTargetFolders;


            // Uses the working area of the screen holding the main form's top-left corner, so the
            // taskbar is not covered.
            Rectangle rect = Screen.GetWorkingArea(new Point(mainform.Left, mainform.Top));
            int desktopRight = rect.Right - this.Width;
            int desktopBottom = rect.Bottom - this.Height;

            // Rows per column, e.g. a 1040-pixel-high working area gives 8.
            int rowsPerColumn = (int)Math.Floor((double)rect.Height / this.Height);

            // Counts only popups that are not disposing or disposed, so closed ones free their
            // slot for the next popup.
            int popupCount = Application.OpenForms.OfType<frmPopup>().Count(frm => (!frm.Disposing) && !frm.IsDisposed);
            // With no popup open, the form keeps the bottom-right corner computed above.
            if (popupCount > 0)
            {
                // Row within the column is count % rowsPerColumn, e.g. 9 open with 8 rows gives
                // row 1.
                desktopBottom = rect.Bottom - this.Height - this.Height * (popupCount % rowsPerColumn);
                if (popupCount >= rowsPerColumn) {
                    // Same example: Floor(9 / 8) + 1 = 2, so x = right - 2 * width.
                    int column = (int)Math.Floor((double)popupCount / rowsPerColumn) + 1;
                    desktopRight = rect.Right - column * this.Width; 
                }
            }

            this.Location = new Point(desktopRight, desktopBottom);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The tick handler is hooked here rather than in the designer, so the display time
            // counts from showing. The interval is whatever ActiveShowTime set, or the Timer
            // default of 100 ms.
            this.ctlTimer.Tick += new EventHandler(ctlTimer_Tick);
            this.ctlTimer.Start();
            // Ten steps of 150 ms block the UI thread for about 1.5 s, and opacity ends at 0.9. A
            // tick that falls due during the fade is only handled after the loop.
            for (double i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(150);
                this.Opacity = i / 10;
            }
        }

        private void ctlTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer keeps running, so if Close throws and the catch swallows it, another
                // attempt follows one second later.
                this.ctlTimer.Interval = 1000;
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// Write-only, in milliseconds; it sets how long the popup stays open after OnShown.
        /// </summary>
        public int ActiveShowTime { set { this.ctlTimer.Interval = value; } }
        public string LinkString { set { this.labLink.Text = value; } }

        private void labLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Directories are deduplicated, so several files in one folder open that folder once.
            List<string> selectedTargetFolders = allTargetFolders.Select(item => Path.GetDirectoryName(item)).Distinct().ToList();

            // check if target folders' parent is target folder, too (no subfolders)
            List<string> parentFolders = selectedTargetFolders.Select(item => Path.GetDirectoryName(item)).Distinct().ToList();
            // If several folders share one parent, only that parent is opened; a single folder, or
            // folders in drive roots (no parent), are opened themselves.
            if (selectedTargetFolders.Count > 1 && parentFolders.Count == 1 && parentFolders[0] != null) selectedTargetFolders = parentFolders;

            // ask if multiple folders should be opened
            if (selectedTargetFolders.Count > 5)
            {
                string sWarningDE = "Die Dateien wurden auf " + selectedTargetFolders.Count + " Zielordner aufgeteilt. Wollen Sie wirklich alle " + selectedTargetFolders.Count + " Ordner öffnen?" + Environment.NewLine;
                string sWarningEN = "The files of this job were saved in " + selectedTargetFolders.Count + " target folders. Do you really want to open each of those " + selectedTargetFolders.Count + " folders?";

                if (TORDARIX_Utility.Language == "Deutsch")
                {
                    // Answering No returns before anything opens, and the popup stays open;
                    // answering Yes falls through to open them all.
                    if (MessageBox.Show(sWarningDE, "PeldaRix", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No) return;
                }
                else
                {
                    if (MessageBox.Show(sWarningEN, "PeldaRix", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No) return;
                }
            }

            foreach (String item in selectedTargetFolders)
            {
                // Starts one Explorer process per folder, then closes the popup.
                Process.Start("explorer.exe", item);
            }
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fixed 480 by 120 size; the constructor's stacking arithmetic uses this Width and Height.
        /// Opacity starts at 0 so the fade in OnShown begins invisible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmPopup));
            this.labLink = new LinkLabel();
            this.ctlTimer = new Timer(this.components);
            this.labStatus = new Label();
            this.picStatus = new PictureBox();
            ((ISupportInitialize)this.picStatus).BeginInit();
            this.SuspendLayout();
            // 
            // labLink
            // 
            this.labLink.BackColor = Color.Transparent;
            this.labLink.Location = new Point(10, 51);
            this.labLink.Name = "labLink";
            this.labLink.Size = new Size(460, 53);
            this.labLink.TabIndex = 0;
            this.labLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.labLink_LinkClicked);
            // 
            // labStatus
            // 
            this.labStatus.AutoSize = true;
            this.labStatus.Location = new Point(47, 15);
            this.labStatus.Margin = new Padding(2, 0, 2, 0);
            this.labStatus.Name = "labStatus";
            this.labStatus.Size = new Size(67, 15);
            this.labStatus.TabIndex = 1;
            this.labStatus.Text = "TORDARIX Status";
            // 
            // picStatus
            // 
            this.picStatus.Location = new Point(10, 10);
            this.picStatus.Margin = new Padding(2);
            this.picStatus.Name = "picStatus";
            this.picStatus.Size = new Size(26, 26);
            this.picStatus.TabIndex = 2;
            this.picStatus.TabStop = false;
            // 
            // frmPopup
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ClientSize = new Size(480, 120);
            this.Controls.Add(this.picStatus);
            this.Controls.Add(this.labStatus);
            this.Controls.Add(this.labLink);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximumSize = new Size(480, 120);
            this.MinimumSize = new Size(480, 120);
            this.Name = "frmPopup";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "PeldaRix";
            this.TopMost = true;
            ((ISupportInitialize)this.picStatus).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
