/*
 * Declares the settings tree as plain classes with public get/set properties and parameterless
 * constructors, the shape that XmlSerializer reads and writes. Property initialisers supply the
 * values an object keeps when a loaded file has no element for them. The root class holds the
 * printer settings, one FX64FormatSettings subclass per output format, the naming rule and the
 * search options. The ExpandableObjectConverter, Category and Editor attributes shape how a
 * property grid shows these objects. FX64NamingRule is the only class with behaviour: it turns a
 * target path into the name the output is written under.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace PeldaRixDll
{
    /// <summary>The converter settings, PeldaRixConfiguration.xml beside the program.</summary>
    public class FX64AutoConverterSettings
    {
        /// <summary>
        /// The initialisers give a fresh object non-null nested settings, so code can read them
        /// without null checks.
        /// </summary>
        public FX64PlotterSettings PlotterSettings { get; set; } = new FX64PlotterSettings();
        /// <summary>"" means the user's Personal folder.</summary>
        public string DefaultConverterTarget { get; set; } = "";
        public bool AutoShutdownServerAfterJob { get; set; }
        public bool CreateJobSubFolder { get; set; } = true;
        public bool RunUpdateCommand { get; set; }
        public bool DeleteTemporaryVaultDownloads { get; set; } = true;
        public bool DownloadVaultfilesToWorkspace { get; set; }
        public bool WatermarkActivated { get; set; }
        public TORDARIX_WatermarkDefinition Watermark { get; set; }
        public int NumberOfCopies { get; set; } = 1;
        public bool OrderDrawingsBySheetsize { get; set; }
        public bool OrderDrawingsAlphabetically { get; set; }
        public bool CheckInConvertedFilesInVault { get; set; }
        public FX64DwgSettings DwgSettings { get; set; } = new FX64DwgSettings();
        public FX64DwfSettings DwfSettings { get; set; } = new FX64DwfSettings();
        public FX64DxfSettings DxfSettings { get; set; } = new FX64DxfSettings();
        public FX64PdfSettings PdfSettings { get; set; } = new FX64PdfSettings();
        public FX64TiffSettings TiffSettings { get; set; } = new FX64TiffSettings();
        public FX64JpegSettings JpegSettings { get; set; } = new FX64JpegSettings();
        public FX64CadSettings CadSettings { get; set; } = new FX64CadSettings();
        public string FileNameSchema { get; set; } = "";
        public FX64NamingRule NamingRule { get; set; } = new FX64NamingRule();
        public bool PrintTimeStamp { get; set; }
        public bool RestartInventorAfterCountReached { get; set; }
        public int RestartCount { get; set; } = 50;
        public bool AutoStartLocalServer { get; set; }
        public int iMaxPathCharCount { get; set; } = 260;
        [Category("Search")]
        public bool ReadExtraInfo { get; set; } = true;
        [Category("Search")]
        public bool ReadDWG { get; set; } = true;
        [Category("Search")]
        public bool FastSearch { get; set; }
        [Category("Search")]
        public bool AllComponentPaths { get; set; }
        [Category("Search")]
        public bool EqualName { get; set; } = true;
        [Category("Search")]
        public bool TopLevel { get; set; }
        /// <summary>
        /// The Editor names the designer's string collection editor by its assembly-qualified name,
        /// so a property grid edits the list as lines of text.
        /// </summary>
        [Category("Search")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public List<string> SearchIgnoreList { get; set; }
        public bool AutoStartJobViewerOnSuccess { get; set; }
        public bool AutoStartJobViewerOnWarning { get; set; }
        /// <summary>
        /// Of the three outcomes, only an error opens the job viewer by default.
        /// </summary>
        public bool AutoStartJobViewerOnError { get; set; } = true;
    }

    /// <summary>Where the output of one format goes.</summary>
    public class FX64FormatSettings
    {
        public bool Activated { get; set; }
        /// <summary>The format folder under the job's target folder.</summary>
        public bool UseDefaultSavePath { get; set; } = true;
        /// <summary>With UseDefaultSavePath off: beside each drawing, else in CustomSavePath.</summary>
        public bool SaveInDrawingPath { get; set; }
        public string CustomSavePath { get; set; } = "";
        /// <summary>With UseDefaultSavePath: the drawings' folder structure rebuilt under the target.</summary>
        public bool RebuildDirectoryStructure { get; set; }
    }

    public class FX64DwgSettings : FX64FormatSettings
    {
        public bool CreateDWGSubFolder { get; set; } = true;
    }

    public class FX64DwfSettings : FX64FormatSettings
    {
        public bool CreateDWFSubFolder { get; set; } = true;
    }

    public class FX64DxfSettings : FX64FormatSettings
    {
        public bool CreateDXFSubFolder { get; set; } = true;
        public string SpecialCase { get; set; } = "";
    }

    public class FX64PdfSettings : FX64FormatSettings
    {
        public bool CreatePDFSubFolder { get; set; } = true;
    }

    public class FX64TiffSettings : FX64FormatSettings
    {
        public bool CreateTIFFSubFolder { get; set; } = true;
    }

    public class FX64JpegSettings : FX64FormatSettings
    {
        public bool CreateJPEGSubFolder { get; set; } = true;
    }

    public class FX64CadSettings : FX64FormatSettings
    {
        public bool CreateSubFolderCAD { get; set; } = true;
        public List<FX64_CadFormat> ExportFormats { get; set; } = new List<FX64_CadFormat>();
    }

    /// <summary>A CAD export format: its folder name and file extension (with the dot).</summary>
    public class FX64_CadFormat
    {
        public string DisplayName { get; set; }
        public string Extension { get; set; }
    }

    public enum FX64NamingRulesEnum
    {
        /// <summary>The output keeps its name and replaces an existing file.</summary>
        NoSuffix,
        /// <summary>"_yyyyMMdd_HHmmss" is added to the name.</summary>
        TimeStampSuffix,
        /// <summary>"_1", "_2", … is added: the first that names no existing file.</summary>
        NumberSuffix
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FX64NamingRule
    {
        /// <summary>
        /// The enum's default is its first member, NoSuffix, so names stay unchanged unless another
        /// rule is set.
        /// </summary>
        public FX64NamingRulesEnum NamingRule { get; set; }

        public string applySuffixToFileName(string fullTargetPath)
        {
            // Path.GetDirectoryName returns null for a root path; "" makes Path.Combine return
            // just the new file name.
            string folder = Path.GetDirectoryName(fullTargetPath) ?? "";
            string name = Path.GetFileNameWithoutExtension(fullTargetPath), extension = Path.GetExtension(fullTargetPath);
            switch (NamingRule)
            {
                case FX64NamingRulesEnum.TimeStampSuffix:
                    // Uses local time to the second, so two outputs written within the same second
                    // get the same name.
                    return Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + extension);
                case FX64NamingRulesEnum.NumberSuffix:
                    // For the target out\a.pdf, with a_1.pdf and a_2.pdf already there, this
                    // returns out\a_3.pdf; the plain a.pdf is never used, even when it is free.
                    for (int i = 1; ; i++)
                    {
                        string numbered = Path.Combine(folder, name + "_" + i + extension);
                        if (!System.IO.File.Exists(numbered)) return numbered;
                    }
                default:
                    // NoSuffix, and any value outside the enum, return the path unchanged.
                    return fullTargetPath;
            }
        }
    }

    /// <summary>The printer part of the settings and of a job.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FX64PlotterSettings
    {
        public bool Activated { get; set; }
        public bool SortDrawingsBySheetsize { get; set; }
        public bool SortDrawingsAlphabetic { get; set; }
        public FX64PrinterConfigurations Configurations { get; set; } = new FX64PrinterConfigurations();
    }

    /// <summary>The defined printer configurations and the one in use (null: none).</summary>
    public class FX64PrinterConfigurations
    {
        public List<Printer> Printers { get; set; } = new List<Printer>();
        public Printer CurrentConfiguration { get; set; }
    }

    public enum PrintScaleModeEnum
    {
        kPrintBestFitScale,
        kPrintFitToActiveWindow,
        kPrintCustomScale,
        kPrintFullScale
    }

    /// <summary>One printer configuration.</summary>
    public class Printer
    {
        public string ConfigurationName { get; set; } = "";
        public string PrinterName { get; set; } = "";
        public FX64PaperSize DrawingPaperSize { get; set; } = new FX64PaperSize();
        /// <summary>"" means the printer's default.</summary>
        public string PaperSourceName { get; set; } = "";
        public PrintScaleModeEnum ScaleMode { get; set; }
        public bool AllColorsBlack { get; set; }
        public bool PrintToFile { get; set; }

        /// <summary>
        /// Lists and combo boxes that show Printer objects display this name.
        /// </summary>
        public override string ToString()
        {
            return ConfigurationName;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FX64PaperSize
    {
        /// <summary>"" means the printer's default.</summary>
        public string FormatName { get; set; } = "";
    }

    /// <summary>A watermark printed on the output: colour, font size, lines, style, opacity, angle.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TORDARIX_WatermarkDefinition
    {
        public enum WatermarkTypeEnum
        {
            FixedText,
            PromptedValue,
            BomQuantity
        }

        public TORDARIX_WatermarkDefinition()
        {
        }

        /// <summary>
        /// WatermarkType keeps its default, FixedText, and VaultParentAssemblyID keeps -1.
        /// </summary>
        public TORDARIX_WatermarkDefinition(Color color, float fontSize, string[] text, bool bold, bool italic, float opacity, float angle)
        {
            Color = color;
            FontSize = fontSize;
            Text = text;
            Bold = bold;
            Italic = italic;
            Opacity = opacity;
            Angle = angle;
        }

        /// <summary>
        /// XmlSerializer does not write a Color as a value, so Color is skipped and ColorArgb
        /// carries it to and from the XML.
        /// </summary>
        [XmlIgnore]
        public Color Color { get; set; }

        /// <summary>
        /// The colour round-trips as one ARGB int; opaque red, for example, is 0xFFFF0000, which is
        /// -65536. After loading, a named colour comes back unnamed, and Color's == treats it as
        /// different from the named one.
        /// </summary>
        public int ColorArgb
        {
            get { return Color.ToArgb(); }
            set { Color = Color.FromArgb(value); }
        }

        public float FontSize { get; set; }
        /// <summary>The lines; "&lt;prompt&gt;" marks a value the user is asked for.</summary>
        [Editor("System.Windows.Forms.Design.StringArrayEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string[] Text { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public float Opacity { get; set; }
        public float Angle { get; set; }
        public WatermarkTypeEnum WatermarkType { get; set; }
        public string AssemblyDocument { get; set; }
        /// <summary>-1: none.</summary>
        public long VaultParentAssemblyID { get; set; } = -1;
    }

    /// <summary>The checked and expanded state of one node of a project's tree.</summary>
    public class ProjectLocationState
    {
        public ProjectLocationState()
        {
        }

        public ProjectLocationState(string nodeKey, bool bChecked, bool bExpanded)
        {
            NodeKey = nodeKey;
            this.bChecked = bChecked;
            this.bExpanded = bExpanded;
        }

        public string NodeKey { get; set; }
        public bool bChecked { get; set; }
        public bool bExpanded { get; set; }
    }

    public class ProjectLocationStates
    {
        public string project { get; set; }
        public List<ProjectLocationState> cLocationStates { get; set; }
    }

    /// <summary>The node states of every design project, kept in the user settings.</summary>
    public class AllProjectLocationStates
    {
        public List<ProjectLocationStates> cAllLocationStates { get; set; }
    }
}
