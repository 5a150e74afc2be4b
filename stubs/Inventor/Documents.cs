// Stand-in for Autodesk Inventor Apprentice: no CAD kernel and no renderer. A "document" is a plain
// text file with the real extension (.iam .ipt .ipn .idw .dwg), one fact a line:
//   Ref: <path>              a referenced document (relative to the file's folder, or absolute)
//   Ref: <path> reference    an assembly component whose BOM structure is Reference
//   Sheet: <size> <orient>   a drawing sheet, e.g. "Sheet: A3 Landscape"
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Inventor
{
    public enum DocumentTypeEnum
    {
        kUnknownDocumentObject = 12289, kPartDocumentObject = 12290, kAssemblyDocumentObject = 12291,
        kDrawingDocumentObject = 12292, kPresentationDocumentObject = 12293
    }

    public enum DrawingSheetSizeEnum
    {
        kDefaultDrawingSheetSize = 9985, kCustomDrawingSheetSize = 9986, kADrawingSheetSize = 9987,
        kBDrawingSheetSize = 9988, kCDrawingSheetSize = 9989, kDDrawingSheetSize = 9990, kEDrawingSheetSize = 9991,
        kA0DrawingSheetSize = 9993, kA1DrawingSheetSize = 9994, kA2DrawingSheetSize = 9995,
        kA3DrawingSheetSize = 9996, kA4DrawingSheetSize = 9997
    }

    public enum PageOrientationTypeEnum
    {
        kDefaultPageOrientation = 10241, kLandscapePageOrientation = 10242, kPortraitPageOrientation = 10243
    }

    /// <summary>
    /// Only these structures exist here, and rows only ever get normal or reference; Inventor's
    /// enum also has phantom, purchased and inseparable structures.
    /// </summary>
    public enum BOMStructureEnum
    {
        kDefaultBOMStructure = 51969, kNormalBOMStructure = 51970, kReferenceBOMStructure = 51972
    }

    /// <summary>One "Ref:" line of a document.</summary>
    internal class Reference
    {
        public string FullFileName;
        public bool IsReference;
    }

    public class ApprenticeServerDocument
    {
        internal readonly List<Reference> References = new List<Reference>();
        internal readonly List<Sheet> SheetList = new List<Sheet>();

        internal ApprenticeServerDocument(string fullFileName, string[] lines)
        {
            FullFileName = fullFileName;
            string folder = Path.GetDirectoryName(fullFileName);
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith("Ref:", StringComparison.OrdinalIgnoreCase))
                {
                    string target = line.Substring(4).Trim();
                    bool isReference = target.EndsWith(" reference", StringComparison.OrdinalIgnoreCase);
                    if (isReference) target = target.Substring(0, target.Length - " reference".Length).Trim();
                    References.Add(new Reference { FullFileName = ApprenticeServerComponent.FullPath(target, folder), IsReference = isReference });
                }
                else if (line.StartsWith("Sheet:", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Substring(6).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    DrawingSheetSizeEnum size;
                    PageOrientationTypeEnum orientation;
                    Enum.TryParse("k" + parts.ElementAtOrDefault(0) + "DrawingSheetSize", true, out size);
                    Enum.TryParse("k" + parts.ElementAtOrDefault(1) + "PageOrientation", true, out orientation);
                    SheetList.Add(new Sheet { Size = size == 0 ? DrawingSheetSizeEnum.kDefaultDrawingSheetSize : size,
                        Orientation = orientation == 0 ? PageOrientationTypeEnum.kDefaultPageOrientation : orientation });
                }
            }
            ReferencedFiles = new ApprenticeServerDocuments(References.Select(r => r.FullFileName));
            ComponentDefinition = DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                ? new AssemblyComponentDefinition(this) : new ComponentDefinition();
        }

        public string FullFileName { get; }
        public string DisplayName { get { return Path.GetFileName(FullFileName); } }

        public DocumentTypeEnum DocumentType
        {
            get
            {
                switch (Path.GetExtension(FullFileName).ToLowerInvariant())
                {
                    case ".iam": return DocumentTypeEnum.kAssemblyDocumentObject;
                    case ".ipt": return DocumentTypeEnum.kPartDocumentObject;
                    case ".ipn": return DocumentTypeEnum.kPresentationDocumentObject;
                    case ".idw":
                    case ".dwg": return DocumentTypeEnum.kDrawingDocumentObject;
                    default: return DocumentTypeEnum.kUnknownDocumentObject;
                }
            }
        }

        public ApprenticeServerDocuments ReferencedFiles { get; }
        public ApprenticeServerDocuments ReferencedDocuments { get { return ReferencedFiles; } }
        public ComponentDefinition ComponentDefinition { get; }
        public PropertySets PropertySets { get; } = new PropertySets();

        /// <summary>No renderer: there is never a preview picture.</summary>
        public object Thumbnail { get { return null; } }

        /// <summary>Ends the document's use; the file was read whole at Open, so nothing stays open.</summary>
        public void Close()
        {
        }
    }

    public class ApprenticeServerDrawingDocument : ApprenticeServerDocument
    {
        internal ApprenticeServerDrawingDocument(string fullFileName, string[] lines) : base(fullFileName, lines)
        {
            Sheets = new Sheets(SheetList);
        }

        public Sheets Sheets { get; }
    }

    /// <summary>Referenced documents, 1-based. Each is read when it is first asked for.</summary>
    public class ApprenticeServerDocuments : IEnumerable
    {
        private readonly List<string> paths;
        private readonly Dictionary<int, ApprenticeServerDocument> opened = new Dictionary<int, ApprenticeServerDocument>();

        internal ApprenticeServerDocuments(IEnumerable<string> paths)
        {
            this.paths = paths.ToList();
        }

        public int Count { get { return paths.Count; } }

        public ApprenticeServerDocument this[int index]
        {
            get
            {
                lock (opened)
                {
                    ApprenticeServerDocument document;
                    if (!opened.TryGetValue(index, out document))
                        opened[index] = document = ApprenticeServerComponent.Read(paths[index - 1], true);
                    return document;
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return this[i];
        }
    }

    public class Sheet
    {
        public DrawingSheetSizeEnum Size { get; internal set; }
        public PageOrientationTypeEnum Orientation { get; internal set; }
    }

    public class Sheets
    {
        private readonly List<Sheet> sheets;
        internal Sheets(List<Sheet> sheets) { this.sheets = sheets; }
        public int Count { get { return sheets.Count; } }
        public Sheet this[int index] { get { return sheets[index - 1]; } }
    }

    public class PropertySet
    {
        public string InternalName { get; internal set; }
    }

    /// <summary>The property sets a document carries; the stand-in's documents have none.</summary>
    public class PropertySets
    {
        private readonly List<PropertySet> sets = new List<PropertySet>();
        public int Count { get { return sets.Count; } }
        /// <summary>
        /// Takes only a 1-based number here, and any number fails because the list is always empty;
        /// Inventor's PropertySets also takes the name of a set.
        /// </summary>
        public PropertySet this[int index] { get { return sets[index - 1]; } }
    }

    public class ComponentDefinition
    {
    }

    public class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(ApprenticeServerDocument assembly)
        {
            BOM = new BOM(assembly);
        }

        public BOM BOM { get; }
    }

    public class BOM
    {
        internal BOM(ApprenticeServerDocument assembly)
        {
            BOMViews = new BOMViews(new BOMView(assembly));
        }

        public BOMViews BOMViews { get; }
    }

    public class BOMViews
    {
        private readonly BOMView view;
        internal BOMViews(BOMView view) { this.view = view; }
        /// <summary>
        /// Only index 1 is accepted here, and it gives the one view built from the Ref lines;
        /// Inventor's BOMViews also takes a view name such as Structured or Parts Only.
        /// </summary>
        public BOMView this[int index]
        {
            get
            {
                if (index != 1) throw new ArgumentOutOfRangeException("index");
                return view;
            }
        }
    }

    public class BOMView
    {
        internal BOMView(ApprenticeServerDocument assembly)
        {
            BOMRows = BOMRowsEnumerator.Of(assembly, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        public BOMRowsEnumerator BOMRows { get; }
    }

    /// <summary>The BOM rows of one assembly: one per Ref line, subassemblies with child rows.</summary>
    public class BOMRowsEnumerator : IEnumerable
    {
        private readonly List<BOMRow> rows;
        private BOMRowsEnumerator(List<BOMRow> rows) { this.rows = rows; }

        internal static BOMRowsEnumerator Of(ApprenticeServerDocument assembly, HashSet<string> parents)
        {
            parents.Add(assembly.FullFileName);
            var rows = new List<BOMRow>();
            // Each Ref line becomes its own row, so a part referenced twice gives two rows;
            // Inventor's BOM merges identical components into one row and counts them in its
            // quantity.
            foreach (Reference reference in assembly.References)
            {
                BOMRowsEnumerator children = null;
                if (Path.GetExtension(reference.FullFileName).Equals(".iam", StringComparison.OrdinalIgnoreCase)
                    && !parents.Contains(reference.FullFileName) && System.IO.File.Exists(reference.FullFileName))
                    children = Of(ApprenticeServerComponent.Read(reference.FullFileName, true), new HashSet<string>(parents, parents.Comparer));
                rows.Add(new BOMRow
                {
                    ReferencedFileDescriptor = new FileDescriptor { FullFileName = reference.FullFileName },
                    BOMStructure = reference.IsReference ? BOMStructureEnum.kReferenceBOMStructure : BOMStructureEnum.kNormalBOMStructure,
                    ChildRows = children
                });
            }
            return new BOMRowsEnumerator(rows);
        }

        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }
    }

    public class BOMRow
    {
        public FileDescriptor ReferencedFileDescriptor { get; internal set; }
        public BOMStructureEnum BOMStructure { get; internal set; }
        public BOMRowsEnumerator ChildRows { get; internal set; }
    }

    public class FileDescriptor
    {
        public string FullFileName { get; internal set; }
    }
}

namespace stdole
{
    /// <summary>A picture handle; the stand-in never makes one (documents have no thumbnail).</summary>
    public interface IPictureDisp
    {
        int Handle { get; }
    }
}
