/*
 * Builds a dialog with one labelled text box per prompt segment, grouped by category so that
 * inputs[c] lines up with promptedCategories[c]. On OK, each category's line is rebuilt from its
 * segments' leading text and the typed values, and whatever followed the last segment is kept.
 * Cancel closes the dialog without touching result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PeldaRixDll;

namespace PeldaRix
{
    /// <summary>
    /// Asks for the values of a watermark's "&lt;prompt&gt;" markers: one input per marker, labelled
    /// with the text before it. result is the watermark's lines with each marker replaced by its
    /// value (DialogResult.OK), or the lines as they were.
    /// </summary>
    internal class frmPromptVars : Form
    {
        internal string[] result;

        private readonly List<Tuple<int, List<string>>> promptedCategories;
        /// <summary>
        /// inputs[c][i] holds the value for segment i of category c. Categories with no segments
        /// get empty lists so the indices stay aligned.
        /// </summary>
        private readonly List<List<TextBox>> inputs = new List<List<TextBox>>();
        private FlowLayoutPanel pnlInputs;
        private Button cmdOK;
        private Button cmdCancel;
        private IContainer components = null;

        internal frmPromptVars(List<Tuple<int, List<string>>> PromptedCategories, TORDARIX_WatermarkDefinition WatermarkDef)
        {
            InitializeComponent();
            promptedCategories = PromptedCategories;
            // Cloning the array lets the dialog rewrite lines without changing WatermarkDef.Text.
            result = (string[])WatermarkDef.Text.Clone();
            foreach (Tuple<int, List<string>> category in PromptedCategories)
            {
                var boxes = new List<TextBox>();
                foreach (string segment in category.Item2)
                {
                    // Each segment ends in an 8-character marker, and the label shows only the
                    // trimmed text before it.
                    pnlInputs.Controls.Add(new Label { AutoSize = true, Text = segment.Substring(0, segment.Length - 8).Trim(), Margin = new Padding(3, 8, 3, 0) });
                    var box = new TextBox { Width = 400 };
                    pnlInputs.Controls.Add(box);
                    boxes.Add(box);
                }
                inputs.Add(boxes);
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            for (int c = 0; c < promptedCategories.Count; c++)
            {
                List<string> segments = promptedCategories[c].Item2;
                if (segments.Count == 0) continue;
                int line = promptedCategories[c].Item1;
                // The segments are taken to cover the line from its start, so their summed length
                // is where the remainder begins. For example, segments of 13 and 14 characters
                // leave the tail starting at index 27.
                string tail = result[line].Substring(segments.Sum(s => s.Length));
                // Each marker is replaced by its box's text as typed, without trimming.
                result[line] = string.Concat(segments.Select((s, i) => s.Substring(0, s.Length - 8) + inputs[c][i].Text)) + tail;
            }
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
            this.pnlInputs = new FlowLayoutPanel();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // pnlInputs
            // 
            this.pnlInputs.AutoScroll = true;
            this.pnlInputs.FlowDirection = FlowDirection.TopDown;
            this.pnlInputs.Location = new Point(12, 12);
            this.pnlInputs.Name = "pnlInputs";
            this.pnlInputs.Size = new Size(420, 250);
            this.pnlInputs.WrapContents = false;
            // 
            // cmdOK
            // 
            this.cmdOK.FlatStyle = FlatStyle.Flat;
            this.cmdOK.Location = new Point(256, 272);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(85, 26);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.FlatStyle = FlatStyle.Flat;
            this.cmdCancel.Location = new Point(347, 272);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(85, 26);
            this.cmdCancel.Text = TORDARIX_Utility.Language == "Deutsch" ? "Abbrechen" : "Cancel";
            // 
            // frmPromptVars
            // 
            this.AcceptButton = this.cmdOK;
            this.BackColor = Color.White;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(444, 310);
            this.Controls.Add(this.pnlInputs);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ForeColor = Color.DimGray;
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPromptVars";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Watermark";
            this.ResumeLayout(false);
        }
    }
}
