/*
 * Modal dialog shown when a server job directory cannot be reached. The constructor puts the
 * directory, and optionally its host, into a link label as separately named links. A click on a
 * link opens Explorer on the matching location. The caller gets DialogResult.Abort or
 * DialogResult.OK from the two buttons. All visible text is replaced by German or English strings
 * after the designer layout is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace PeldaRix {
    internal class frmNoAccess : Form {

        /// <summary>
        /// The displayed path; a click on the "Target Directory" link opens its parent folder
        /// (Path.GetDirectoryName), not the path itself.
        /// </summary>
        private String sTargetDirectory;
        private String sHost;

        private Label labMessage1;
        private LinkLabel linkJobFolder;
        private Label labMessage2;
        private Button cmdAbort;
        private Button cmdContinue;
        private PictureBox pictureBox1;
        private IContainer components = null;

        internal frmNoAccess() {
            InitializeComponent();
            InitializeLanguage();
        }

        /// <summary>
        /// One link spans the whole text, and the link's data is the path. The handler uses only
        /// the link's name, so the data is not read.
        /// </summary>
        internal frmNoAccess(String argTargetDirectory) {
            InitializeComponent();
            InitializeLanguage();

            sTargetDirectory = argTargetDirectory;
            linkJobFolder.Text = sTargetDirectory;
            linkJobFolder.Links.Add(0, sTargetDirectory.Length, sTargetDirectory);
            linkJobFolder.Links[0].Name = "Target Directory";
        }

        internal frmNoAccess(String argTargetDirectory, String argHost) {
            InitializeComponent();
            InitializeLanguage();

            sTargetDirectory = argTargetDirectory;
            sHost = argHost;
            linkJobFolder.Text = sTargetDirectory + " @ " + sHost;

            // For a UNC path both parts become links. The host link starts after the three
            // characters of " @ ", e.g. a 10-character path with a 4-character host gives text of
            // 17 characters and a host link at index 13, length 4.
            if (sTargetDirectory.StartsWith(@"\\")) {
                linkJobFolder.Links.Add(0, sTargetDirectory.Length);
                linkJobFolder.Links[0].Name = "Target Directory";
                linkJobFolder.Links.Add(sTargetDirectory.Length + 3, sHost.Length);
                linkJobFolder.Links[1].Name = "Host";
            }
            else {
                // Otherwise only the host part is clickable, so it is link 0 and the name must be
                // set on index 0.
                linkJobFolder.Links.Add(sTargetDirectory.Length + 3, sHost.Length);
                linkJobFolder.Links[0].Name = "Host";
            }
        }

        private void cmdAbort_Click(object sender, EventArgs e) {
            // Abort and OK are the two outcomes the caller can tell apart; closing with the
            // title-bar button gives neither of them.
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        private void cmdContinue_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void linkJobFolder_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                // Dispatch is on the Name given to each link in the constructors; a link with any
                // other name does nothing.
                switch (e.Link.Name) {
                    case "Target Directory":
                        Process.Start("explorer.exe", Path.GetDirectoryName(sTargetDirectory));
                        break;

                    case "Host":
                        // Prefixing "\\" makes Explorer list the shares of the host.
                        System.Diagnostics.Process.Start("explorer.exe", @"\\" + sHost);
                        break;
                }
            }
            catch (Exception ex) {
                // The exception is shown instead of propagating out of the event handler, so a
                // failed Explorer start leaves the dialog open.
                MessageBox.Show(ex.ToString(), ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        private void InitializeLanguage() {
            // German is used only when the setting is exactly "Deutsch"; any other value gives
            // English. This must run after InitializeComponent, because it writes to controls that
            // method creates and replaces the German designer texts.
            if (TORDARIX_Utility.Language == "Deutsch") {
                this.Text = "Unzureichende Zugriffsrechte";
                cmdContinue.Text = "Job fortsetzen. Ich hole die konvertierten Dateien vom Server manuell.";
                cmdAbort.Text = "Job abbrechen. Ich möchte zuerst den Server Job-Verzeichnis freigeben.";
                labMessage1.Text = @"Zugriff auf das Server Job-Verzeichnis:";
                labMessage2.Text = @"war nicht möglich. Um die fertigen Jobs lokal in Ihr Zielverzeichnis holen zu können, muss der Zugriff zum Server Job-Verzeichnis gewährleistet werden.";
            }
            else {
                this.Text = "Insufficient access rights";
                cmdContinue.Text = "Continue job. I will copy my finshed job files from the server manually.";
                cmdAbort.Text = "Abort job. First I want to share the server job directory.";
                labMessage1.Text = @"Access to the folder:";
                labMessage2.Text = @"is not allowed. This folder must be accessable if the finished jobs should be copied into your local target directory.";
            }
        }

        private void frmNoAccess_Load(object sender, EventArgs e) {
            Invalidate();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The continue button sits above the abort button (y 190 vs 229),
        /// and its tab order comes after it. The texts set here are overwritten by
        /// InitializeLanguage.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmNoAccess));
            this.labMessage1 = new Label();
            this.linkJobFolder = new LinkLabel();
            this.labMessage2 = new Label();
            this.cmdAbort = new Button();
            this.cmdContinue = new Button();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // labMessage1
            // 
            this.labMessage1.AutoSize = true;
            this.labMessage1.Location = new Point(10, 46);
            this.labMessage1.Margin = new Padding(2, 0, 2, 0);
            this.labMessage1.Name = "labMessage1";
            this.labMessage1.Size = new Size(227, 15);
            this.labMessage1.TabIndex = 0;
            this.labMessage1.Text = "Der Zugriff auf das Server Job-Verzeichnis:";
            // 
            // linkJobFolder
            // 
            this.linkJobFolder.Location = new Point(10, 79);
            this.linkJobFolder.Margin = new Padding(2, 0, 2, 0);
            this.linkJobFolder.Name = "linkJobFolder";
            this.linkJobFolder.Size = new Size(453, 26);
            this.linkJobFolder.TabIndex = 1;
            this.linkJobFolder.TabStop = true;
            this.linkJobFolder.Text = "linkLabel1";
            this.linkJobFolder.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkJobFolder_LinkClicked);
            // 
            // labMessage2
            // 
            this.labMessage2.Location = new Point(10, 120);
            this.labMessage2.Margin = new Padding(2, 0, 2, 0);
            this.labMessage2.Name = "labMessage2";
            this.labMessage2.Size = new Size(492, 42);
            this.labMessage2.TabIndex = 2;
            this.labMessage2.Text = "war nicht möglich. Um die fertigen Jobs lokal in Ihr Zielverzeichnis holen zu können, muss der Zugriff zu dem Server Job-Verzeichnis gewährleistet werden. ";
            // 
            // cmdAbort
            // 
            this.cmdAbort.FlatStyle = FlatStyle.Flat;
            this.cmdAbort.Image = (Image)resources.GetObject("cmdAbort.Image");
            this.cmdAbort.ImageAlign = ContentAlignment.MiddleLeft;
            this.cmdAbort.Location = new Point(10, 229);
            this.cmdAbort.Margin = new Padding(2, 2, 2, 2);
            this.cmdAbort.Name = "cmdAbort";
            this.cmdAbort.Size = new Size(492, 26);
            this.cmdAbort.TabIndex = 3;
            this.cmdAbort.Text = "Job abbrechen. Ich möchte zuerst den Server Job-Verzeichnis freigeben.";
            this.cmdAbort.UseVisualStyleBackColor = true;
            this.cmdAbort.Click += new EventHandler(this.cmdAbort_Click);
            // 
            // cmdContinue
            // 
            this.cmdContinue.FlatStyle = FlatStyle.Flat;
            this.cmdContinue.Image = (Image)resources.GetObject("cmdContinue.Image");
            this.cmdContinue.ImageAlign = ContentAlignment.MiddleLeft;
            this.cmdContinue.Location = new Point(10, 190);
            this.cmdContinue.Margin = new Padding(2, 2, 2, 2);
            this.cmdContinue.Name = "cmdContinue";
            this.cmdContinue.Size = new Size(492, 26);
            this.cmdContinue.TabIndex = 4;
            this.cmdContinue.Text = "Job fortsetzen. Ich hole die konvertierten Dateien von dem Server manuell.";
            this.cmdContinue.UseVisualStyleBackColor = true;
            this.cmdContinue.Click += new EventHandler(this.cmdContinue_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox1.Image = PeldaRix.Properties.Resources.back_warning1;
            this.pictureBox1.Location = new Point(13, 10);
            this.pictureBox1.Margin = new Padding(2, 2, 2, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // frmNoAccess
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ClientSize = new Size(511, 264);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cmdContinue);
            this.Controls.Add(this.cmdAbort);
            this.Controls.Add(this.labMessage2);
            this.Controls.Add(this.linkJobFolder);
            this.Controls.Add(this.labMessage1);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Margin = new Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNoAccess";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Unzureichende Zugriffsrechte";
            this.Load += new EventHandler(this.frmNoAccess_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
