/*
 * Shows a caller's message, a list of file paths and up to two buttons whose DialogResult decides
 * whether the caller goes on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PeldaRix
{
    /// <summary>
    /// Lists the drawings that can't be processed: OK goes on (DialogResult.OK), cancel stops the
    /// job (DialogResult.Cancel). A cancel text of "" hides the cancel button.
    /// </summary>
    internal class frmInvalidDrawings : Form
    {
        private Label labMessage;
        private ListView lvwFiles;
        private Button cmdOK;
        private Button cmdCancel;
        private IContainer components = null;

        internal frmInvalidDrawings(string message, string okText, string cancelText, string caption, List<string> files)
        {
            InitializeComponent();
            labMessage.Text = message;
            cmdOK.Text = okText;
            cmdCancel.Text = cancelText;
            cmdCancel.Visible = cancelText != "";
            this.Text = caption;
            // Each path becomes one row in the single untitled column.
            foreach (string file in files) lvwFiles.Items.Add(file);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter presses OK. No CancelButton is set, so Esc does nothing, but closing the window
        /// with its close box still returns DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.labMessage = new Label();
            this.lvwFiles = new ListView();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // labMessage
            // 
            this.labMessage.Location = new Point(12, 12);
            this.labMessage.Name = "labMessage";
            this.labMessage.Size = new Size(560, 40);
            // 
            // lvwFiles
            // 
            this.lvwFiles.Columns.Add("", 540);
            this.lvwFiles.FullRowSelect = true;
            this.lvwFiles.Location = new Point(12, 56);
            this.lvwFiles.Name = "lvwFiles";
            this.lvwFiles.Size = new Size(560, 220);
            this.lvwFiles.View = View.Details;
            // 
            // cmdOK
            // 
            this.cmdOK.AutoSize = true;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Location = new Point(300, 286);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(130, 26);
            // 
            // cmdCancel
            // 
            this.cmdCancel.AutoSize = true;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.FlatStyle = FlatStyle.Flat;
            this.cmdCancel.Location = new Point(442, 286);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(130, 26);
            // 
            // frmInvalidDrawings
            // 
            this.AcceptButton = this.cmdOK;
            this.BackColor = Color.White;
            this.ClientSize = new Size(584, 324);
            this.Controls.Add(this.labMessage);
            this.Controls.Add(this.lvwFiles);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInvalidDrawings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PeldaRix";
            this.ResumeLayout(false);
        }
    }
}
