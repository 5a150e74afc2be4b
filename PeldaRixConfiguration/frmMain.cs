/*
 * Loads the settings object from the XML file beside the assembly, or starts a new one when the
 * file is missing, and edits that one object in place. It builds one PropertyGrid tab per settings
 * part, and OK serializes the object back. On the printer tab, the list box mirrors
 * Configurations.Printers index for index. Each handler that changes the list rebuilds it through
 * FillPrinterList and then restores the selection. The grid shows the Printer at the selected
 * index.
 */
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
        private TabPage tabPrinter;
        private ListBox lstPrinters;
        private PropertyGrid grdPrinter;
        private FlowLayoutPanel pnlPrinterButtons;
        private Button cmdNew;
        private Button cmdDelete;
        private Button cmdUse;
        private Button cmdOK;
        private Button cmdCancel;
        private IContainer components = null;

        public frmMain() : this("")
        {
        }

        public frmMain(string startPage)
        {
            // A file that exists but cannot be deserialized throws out of the constructor, so the
            // dialog never opens.
            settings = File.Exists(settingsFile) ? FX64Serialization.readXML<FX64AutoConverterSettings>(settingsFile) : new FX64AutoConverterSettings();
            InitializeComponent();
            AddGridPage("tabGeneral", "General", settings, null);
            AddGridPage("tabSearchOptions", "Search options", settings, "Search");
            // Tabs appear in the order they are added, so the printer page sits between Search
            // options and PDF.
            this.tabPages.TabPages.Add(this.tabPrinter);
            AddGridPage("6", "PDF", settings.PdfSettings, null);
            AddGridPage("7", "TIFF", settings.TiffSettings, null);
            AddGridPage("8", "JPEG", settings.JpegSettings, null);
            AddGridPage("9", "DXF", settings.DxfSettings, null);
            AddGridPage("10", "DWG", settings.DwgSettings, null);
            AddGridPage("11", "DWF", settings.DwfSettings, null);
            AddGridPage("12", "CAD", settings.CadSettings, null);
            // The configuration in use is one of the list after reading the file back.
            FX64PrinterConfigurations configurations = settings.PlotterSettings.Configurations;
            if (configurations.CurrentConfiguration != null)
            {
                // Relinks by ConfigurationName so the "●" marker and the delete check find the
                // in-use entry. When no entry has that name, the object read back stays current
                // but is not marked.
                Printer listed = configurations.Printers.FirstOrDefault(printer => printer.ConfigurationName == configurations.CurrentConfiguration.ConfigurationName);
                if (listed != null) configurations.CurrentConfiguration = listed;
            }
            FillPrinterList();
            // Outputs 6–12 are page names themselves, but the printer page is named "tabPrinter",
            // so "15" is translated. A null, empty or unknown name leaves the first tab (General)
            // selected.
            string page = startPage == "15" ? "tabPrinter" : startPage;
            if (page != null && tabPages.TabPages.ContainsKey(page)) tabPages.SelectedTab = tabPages.TabPages[page];
        }

        private void AddGridPage(string name, string text, object part, string category)
        {
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.ToolbarVisible = false;
            grid.SelectedObject = part;
            // Mono's grid applies BrowsableAttributes only on a refresh after the object is set.
            if (category != null) grid.BrowsableAttributes = new AttributeCollection(new CategoryAttribute(category));
            grid.Refresh();
            TabPage page = new TabPage(text);
            page.Name = name;
            page.Controls.Add(grid);
            tabPages.TabPages.Add(page);
        }

        /// <summary>The printer configurations, the one in use marked.</summary>
        private void FillPrinterList()
        {
            FX64PrinterConfigurations configurations = settings.PlotterSettings.Configurations;
            lstPrinters.Items.Clear();
            // Items are added in Printers order, so a list index is also a Printers index, which
            // every handler relies on.
            foreach (Printer printer in configurations.Printers)
                lstPrinters.Items.Add(printer == configurations.CurrentConfiguration ? "● " + printer : printer.ToString());
        }

        private void lstPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the grid is then emptied.
            grdPrinter.SelectedObject = lstPrinters.SelectedIndex < 0 ? null : settings.PlotterSettings.Configurations.Printers[lstPrinters.SelectedIndex];
        }

        private void grdPrinter_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Rebuilding shows names changed in the grid, but Clear drops the selection. Restoring
            // the saved index reselects the same printer through SelectedIndexChanged.
            int index = lstPrinters.SelectedIndex;
            FillPrinterList();
            lstPrinters.SelectedIndex = index;
        }

        private void cmdNew_Click(object sender, EventArgs e)
        {
            FX64PrinterConfigurations configurations = settings.PlotterSettings.Configurations;
            Printer printer = new Printer();
            // The number comes from the count, not from existing names. For example, with two
            // printers the new one is "Configuration 3"; after a delete, a new name can equal a
            // remaining one.
            printer.ConfigurationName = "Configuration " + (configurations.Printers.Count + 1);
            configurations.Printers.Add(printer);
            FillPrinterList();
            // Selecting the appended last item makes SelectedIndexChanged show it in the grid for
            // editing.
            lstPrinters.SelectedIndex = configurations.Printers.Count - 1;
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (lstPrinters.SelectedIndex < 0) return;
            FX64PrinterConfigurations configurations = settings.PlotterSettings.Configurations;
            Printer printer = configurations.Printers[lstPrinters.SelectedIndex];
            configurations.Printers.Remove(printer);
            // Deleting the in-use configuration leaves none marked until Use is pressed again.
            if (configurations.CurrentConfiguration == printer) configurations.CurrentConfiguration = null;
            FillPrinterList();
            // The rebuilt list has no selection, so the grid is cleared to match.
            grdPrinter.SelectedObject = null;
        }

        private void cmdUse_Click(object sender, EventArgs e)
        {
            if (lstPrinters.SelectedIndex < 0) return;
            // Saved before FillPrinterList, whose Clear resets SelectedIndex to -1.
            int index = lstPrinters.SelectedIndex;
            settings.PlotterSettings.Configurations.CurrentConfiguration = settings.PlotterSettings.Configurations.Printers[index];
            FillPrinterList();
            lstPrinters.SelectedIndex = index;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            // The dialog result is set only after the write returns. Everything edited, on any
            // tab, is written at once.
            FX64Serialization.writeXML(settings, settingsFile);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // cmdCancel is also the form's CancelButton, so Esc ends here too and nothing is
            // written.
            this.DialogResult = DialogResult.Cancel;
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
            this.tabPrinter = new TabPage();
            this.lstPrinters = new ListBox();
            this.grdPrinter = new PropertyGrid();
            this.pnlPrinterButtons = new FlowLayoutPanel();
            this.cmdNew = new Button();
            this.cmdDelete = new Button();
            this.cmdUse = new Button();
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
            // tabPrinter
            // 
            this.tabPrinter.Controls.Add(this.grdPrinter);
            this.tabPrinter.Controls.Add(this.lstPrinters);
            this.tabPrinter.Controls.Add(this.pnlPrinterButtons);
            this.tabPrinter.Name = "tabPrinter";
            this.tabPrinter.Text = "Printer";
            // 
            // lstPrinters
            // 
            this.lstPrinters.Dock = DockStyle.Left;
            this.lstPrinters.Name = "lstPrinters";
            this.lstPrinters.Width = 200;
            this.lstPrinters.SelectedIndexChanged += new EventHandler(this.lstPrinters_SelectedIndexChanged);
            // 
            // grdPrinter
            // 
            this.grdPrinter.Dock = DockStyle.Fill;
            this.grdPrinter.Name = "grdPrinter";
            this.grdPrinter.ToolbarVisible = false;
            this.grdPrinter.PropertyValueChanged += new PropertyValueChangedEventHandler(this.grdPrinter_PropertyValueChanged);
            // 
            // pnlPrinterButtons
            // 
            this.pnlPrinterButtons.Controls.Add(this.cmdNew);
            this.pnlPrinterButtons.Controls.Add(this.cmdDelete);
            this.pnlPrinterButtons.Controls.Add(this.cmdUse);
            this.pnlPrinterButtons.Dock = DockStyle.Bottom;
            this.pnlPrinterButtons.Height = 34;
            this.pnlPrinterButtons.Name = "pnlPrinterButtons";
            // 
            // cmdNew
            // 
            this.cmdNew.FlatStyle = FlatStyle.Flat;
            this.cmdNew.Name = "cmdNew";
            this.cmdNew.Text = "New";
            this.cmdNew.Click += new EventHandler(this.cmdNew_Click);
            // 
            // cmdDelete
            // 
            this.cmdDelete.FlatStyle = FlatStyle.Flat;
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Text = "Delete";
            this.cmdDelete.Click += new EventHandler(this.cmdDelete_Click);
            // 
            // cmdUse
            // 
            this.cmdUse.AutoSize = true;
            this.cmdUse.FlatStyle = FlatStyle.Flat;
            this.cmdUse.Name = "cmdUse";
            this.cmdUse.Text = "Use";
            this.cmdUse.Click += new EventHandler(this.cmdUse_Click);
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
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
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
