// Stand-in for the maker's licence component FX64Lic: the software information dialog. It shows the
// program, module, version, build and licence state; no licence can be entered here.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FX64Lic
{
    public class frmSoftwareInformation : Form
    {
        private Label labInfo;
        private Button cmdOK;

        public frmSoftwareInformation(int trial, int module, int version, string productYear, string dllBuild, string programFolder)
        {
            InitializeComponent();
            labInfo.Text = "PeldaRix " + productYear + " Client" + Environment.NewLine + Environment.NewLine
                + "Module: " + module + Environment.NewLine
                + "Version: " + version + Environment.NewLine
                + "Build: " + dllBuild + Environment.NewLine
                + "Program folder: " + programFolder + Environment.NewLine + Environment.NewLine
                + "Licence: " + (trial == 1 ? "Trial (no valid licence is installed)" : "Full");
        }

        private void InitializeComponent()
        {
            this.labInfo = new Label();
            this.cmdOK = new Button();
            this.SuspendLayout();
            this.labInfo.Location = new Point(12, 12);
            this.labInfo.Name = "labInfo";
            this.labInfo.Size = new Size(400, 150);
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Location = new Point(332, 170);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(80, 26);
            this.cmdOK.Text = "OK";
            this.AcceptButton = this.cmdOK;
            this.BackColor = Color.White;
            this.ClientSize = new Size(424, 208);
            this.Controls.Add(this.labInfo);
            this.Controls.Add(this.cmdOK);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSoftwareInformation";
            this.Text = "Software information";
            this.ResumeLayout(false);
        }
    }
}
