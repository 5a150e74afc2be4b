/*
 * Shows a borderless, always-on-top window centred on the screen, with a fixed title, a one-line
 * status text and a thin progress bar. Its four setters are the FX64ISplashInterface members, and
 * they change the status text, opacity, visibility and progress of the window that
 * InitializeComponent builds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PeldaRix
{
    /// <summary>
    /// The start screen: program name, the current start step and a progress bar. Run by
    /// FX64Splasher on its own thread; every call arrives through Invoke.
    /// </summary>
    public class frmSplash : Form, FX64ISplashInterface
    {
        private Label labTitle;
        private Label labStatus;
        private ProgressBar prgProgress;
        private IContainer components = null;

        public frmSplash()
        {
            InitializeComponent();
        }

        public void SetStatusInfo(string NewStatusInfo)
        {
            // A null status is shown as an empty line rather than passed on to the label.
            labStatus.Text = NewStatusInfo ?? "";
        }

        public void SetOpacityValue(double NewOpacityValue)
        {
            this.Opacity = NewOpacityValue;
        }

        public void SetFormVisibility(bool FormVisible)
        {
            this.Visible = FormVisible;
        }

        public void SetProgressValue(int NewProgressValue)
        {
            // Clamps to the bar's range first, because ProgressBar.Value throws
            // ArgumentOutOfRangeException outside Minimum..Maximum. With the default range of 0 to
            // 100, a value of 150 shows as 100 and -5 shows as 0.
            prgProgress.Value = Math.Max(prgProgress.Minimum, Math.Min(prgProgress.Maximum, NewProgressValue));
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
            this.labTitle = new Label();
            this.labStatus = new Label();
            this.prgProgress = new ProgressBar();
            this.SuspendLayout();
            // 
            // labTitle
            // 
            this.labTitle.Font = new Font("Segoe UI", 20F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.labTitle.Location = new Point(20, 30);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = new Size(400, 45);
            this.labTitle.Text = "PeldaRix 2022 Client";
            // 
            // labStatus
            // 
            this.labStatus.Location = new Point(22, 110);
            this.labStatus.Name = "labStatus";
            this.labStatus.Size = new Size(400, 20);
            // 
            // prgProgress
            // 
            this.prgProgress.Location = new Point(22, 140);
            this.prgProgress.Name = "prgProgress";
            this.prgProgress.Size = new Size(400, 8);
            // 
            // frmSplash
            // 
            this.BackColor = Color.White;
            this.ClientSize = new Size(444, 170);
            this.Controls.Add(this.labTitle);
            this.Controls.Add(this.labStatus);
            this.Controls.Add(this.prgProgress);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PeldaRix";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
