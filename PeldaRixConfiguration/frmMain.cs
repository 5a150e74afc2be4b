using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PeldaRixDll;

namespace PeldaRixConfiguration
{
    /// <summary>
    /// The configuration dialog: a page per part of PeldaRixConfiguration.xml beside the program.
    /// OK writes the file (DialogResult.OK); Cancel writes nothing. The start page is a page name
    /// ("tabSearchOptions", "tabPrinter") or an output's number (6 PDF … 12 CAD, 15 printer).
    /// </summary>
    public class frmMain : Form
    {
        private readonly string settingsFile = Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "PeldaRixConfiguration.xml");
        private readonly FX64AutoConverterSettings settings;

        private TabControl tabPages;
        private ListBox lstPrinters;
        private PropertyGrid grdPrinter;
        private Button cmdOK;
        private Button cmdCancel;
        private IContainer components = null;

        public frmMain() : this("")
        {
        }

        public frmMain(string startPage)
        {
            settings = File.Exists(settingsFile) ? FX64Serialization.readXML<FX64AutoConverterSettings>(settingsFile) : new FX64AutoConverterSettings();
            InitializeComponent();
            AddGridPage("tabGeneral", "General", settings, null);
            AddGridPage("tabSearchOptions", "Search options", settings, "Search");
            AddPrinterPage();
            AddGridPage("6", "PDF", settings.PdfSettings, null);
            AddGridPage("7", "TIFF", settings.TiffSettings, null);
            AddGridPage("8", "JPEG", settings.JpegSettings, null);
            AddGridPage("9", "DXF", settings.DxfSettings, null);
            AddGridPage("10", "DWG", settings.DwgSettings, null);
            AddGridPage("11", "DWF", settings.DwfSettings, null);
            AddGridPage("12", "CAD", settings.CadSettings, null);
            string page = startPage == "15" ? "tabPrinter" : startPage;
            if (tabPages.TabPages.ContainsKey(page ?? "")) tabPages.SelectedTab = tabPages.TabPages[page];
        }

        private void AddGridPage(string name, string text, object part, string category)
        {
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = part, ToolbarVisible = false };
            if (category != null) grid.BrowsableAttributes = new AttributeCollection(new CategoryAttribute(category));
            var page = new TabPage(text) { Name = name };
            page.Controls.Add(grid);
            tabPages.TabPages.Add(page);
        }

        /// <summary>The printer configurations: define, delete, and choose the one in use.</summary>
        private void AddPrinterPage()
        {
            var page = new TabPage("Printer") { Name = "tabPrinter" };
            lstPrinters = new ListBox { Dock = DockStyle.Left, Width = 200 };
            grdPrinter = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            var cmdNew = new Button { Text = "New", FlatStyle = FlatStyle.Flat };
            var cmdDelete = new Button { Text = "Delete", FlatStyle = FlatStyle.Flat };
            var cmdUse = new Button { Text = "Use", FlatStyle = FlatStyle.Flat, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cmdNew, cmdDelete, cmdUse });
            page.Controls.Add(grdPrinter);
            page.Controls.Add(lstPrinters);
            page.Controls.Add(buttons);
            tabPages.TabPages.Add(page);

            FX64PrinterConfigurations configurations = settings.PlotterSettings.Configurations;
            void Refill()
            {
                lstPrinters.Items.Clear();
                foreach (Printer printer in configurations.Printers)
                    lstPrinters.Items.Add(printer == configurations.CurrentConfiguration ? "● " + printer : printer.ToString());
            }
            lstPrinters.SelectedIndexChanged += (s, e) =>
                grdPrinter.SelectedObject = lstPrinters.SelectedIndex < 0 ? null : configurations.Printers[lstPrinters.SelectedIndex];
            grdPrinter.PropertyValueChanged += (s, e) => { int index = lstPrinters.SelectedIndex; Refill(); lstPrinters.SelectedIndex = index; };
            cmdNew.Click += (s, e) =>
            {
                configurations.Printers.Add(new Printer { ConfigurationName = "Configuration " + (configurations.Printers.Count + 1) });
                Refill();
                lstPrinters.SelectedIndex = configurations.Printers.Count - 1;
            };
            cmdDelete.Click += (s, e) =>
            {
                if (lstPrinters.SelectedIndex < 0) return;
                Printer printer = configurations.Printers[lstPrinters.SelectedIndex];
                configurations.Printers.Remove(printer);
                if (configurations.CurrentConfiguration == printer) configurations.CurrentConfiguration = null;
                Refill();
            };
            cmdUse.Click += (s, e) =>
            {
                if (lstPrinters.SelectedIndex < 0) return;
                int index = lstPrinters.SelectedIndex;
                configurations.CurrentConfiguration = configurations.Printers[index];
                Refill();
                lstPrinters.SelectedIndex = index;
            };
            // The configuration in use is one of the list after reading the file back.
            configurations.CurrentConfiguration = configurations.Printers.FirstOrDefault(p => p.ConfigurationName == configurations.CurrentConfiguration?.ConfigurationName)
                ?? configurations.CurrentConfiguration;
            Refill();
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            FX64Serialization.writeXML(settings, settingsFile);
            this.DialogResult = DialogResult.OK;
            this.Close();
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
            this.tabPages = new TabControl();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // tabPages
            // 
            this.tabPages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabPages.Location = new Point(10, 10);
            this.tabPages.Name = "tabPages";
            this.tabPages.Size = new Size(664, 400);
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Location = new Point(498, 420);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(85, 26);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.FlatStyle = FlatStyle.Flat;
            this.cmdCancel.Location = new Point(589, 420);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(85, 26);
            this.cmdCancel.Text = "Cancel";
            // 
            // frmMain
            // 
            this.BackColor = Color.White;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(684, 456);
            this.Controls.Add(this.tabPages);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PeldaRix Configuration";
            this.ResumeLayout(false);
        }
    }
}
