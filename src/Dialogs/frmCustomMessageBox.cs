/*
 * Shows a fixed Yes/No question in a small white tool window, with its button and check box texts
 * in German or English as TORDARIX_Utility.Language decides. The check box's CheckedChanged
 * handler copies its state into bDontShowAgain. Each button closes the form with its DialogResult,
 * Yes or No, which ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PeldaRix.Dialogs
{
    /// <summary>
    /// A question with a "don't show again" check box, read from bDontShowAgain after the dialog
    /// closed. The last argument is the default button (0 the first, 1 the second).
    /// </summary>
    public class frmCustomMessageBox : Form
    {
        public enum DialogType
        {
            YesNo
        }

        public bool bDontShowAgain;

        private Label labMessage;
        private CheckBox chkDontShowAgain;
        private Button cmdYes;
        private Button cmdNo;
        private IContainer components = null;

        public frmCustomMessageBox(DialogType type, string text, int defaultButton)
        {
            InitializeComponent();
            // Only the exact value "Deutsch" switches the texts to German.
            bool german = TORDARIX_Utility.Language == "Deutsch";
            labMessage.Text = text;
            cmdYes.Text = german ? "Ja" : "Yes";
            cmdNo.Text = german ? "Nein" : "No";
            chkDontShowAgain.Text = german ? "Diese Meldung nicht mehr anzeigen" : "Don't show this message again";
            // Any value other than 1 makes Yes the button that Enter presses; Escape always
            // presses No, through CancelButton.
            this.AcceptButton = defaultButton == 1 ? cmdNo : cmdYes;
        }

        private void chkDontShowAgain_CheckedChanged(object sender, EventArgs e)
        {
            // The result is copied to a public field so the caller can read it after ShowDialog
            // returns.
            bDontShowAgain = chkDontShowAgain.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // components always stays null here, because InitializeComponent never creates it.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labMessage = new Label();
            this.chkDontShowAgain = new CheckBox();
            this.cmdYes = new Button();
            this.cmdNo = new Button();
            this.SuspendLayout();
            // 
            // labMessage
            // 
            this.labMessage.Location = new Point(12, 12);
            this.labMessage.Name = "labMessage";
            this.labMessage.Size = new Size(420, 70);
            // 
            // chkDontShowAgain
            // 
            this.chkDontShowAgain.Location = new Point(12, 90);
            this.chkDontShowAgain.Name = "chkDontShowAgain";
            this.chkDontShowAgain.Size = new Size(420, 22);
            this.chkDontShowAgain.CheckedChanged += new EventHandler(this.chkDontShowAgain_CheckedChanged);
            // 
            // cmdYes
            // 
            this.cmdYes.DialogResult = DialogResult.Yes;
            this.cmdYes.FlatStyle = FlatStyle.Flat;
            this.cmdYes.Location = new Point(256, 122);
            this.cmdYes.Name = "cmdYes";
            this.cmdYes.Size = new Size(85, 26);
            // 
            // cmdNo
            // 
            this.cmdNo.DialogResult = DialogResult.No;
            this.cmdNo.FlatStyle = FlatStyle.Flat;
            this.cmdNo.Location = new Point(347, 122);
            this.cmdNo.Name = "cmdNo";
            this.cmdNo.Size = new Size(85, 26);
            // 
            // frmCustomMessageBox
            // 
            this.BackColor = Color.White;
            this.CancelButton = this.cmdNo;
            this.ClientSize = new Size(444, 160);
            this.Controls.Add(this.labMessage);
            this.Controls.Add(this.chkDontShowAgain);
            this.Controls.Add(this.cmdYes);
            this.Controls.Add(this.cmdNo);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCustomMessageBox";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PeldaRix";
            this.ResumeLayout(false);
        }
    }
}
