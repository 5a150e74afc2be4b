/// <summary>
/// Pairs an InventorFile string with a FileReference string and an OccurrenceIsReference flag, and
/// also carries a drawing's sheet count, sheet format and sheet orientation as plain strings. The
/// format setter removes every lowercase "k" and the text "DrawingSheetSize", so
/// "kA4DrawingSheetSize" becomes "A4". The orientation setter removes every "k" and
/// "PageOrientation", then turns "Portrait" into "Vertikal" and "Landscape" into "Horizontal". If
/// either setter gets null, Replace throws and the catch stores the value unchanged.
/// </summary>
internal class FileAndReference {

    private string _inventorFile;
    private string _fileReference;
    private bool _OccurrenceIsReference;
    private string _drawingSheetsCount;
    private string _drawingSheetFormat;
    private string _drawingSheetOrientation;

    internal FileAndReference(string argInventorFile, string argFileReference, bool argOccurrenceIsReference) {
        _inventorFile = argInventorFile;
        _fileReference = argFileReference;
        _OccurrenceIsReference = argOccurrenceIsReference;
    }

    internal string InventorFile {
        get { return _inventorFile; }
        set { _inventorFile = value; }
    }

    internal string FileReference {
        get { return _fileReference; }
        set { _fileReference = value; }
    }

    public bool OccurrenceIsReference {
        get { return _OccurrenceIsReference; }
        set { _OccurrenceIsReference = value; }
    }

    internal string DrawingSheetsCount {
        get { return _drawingSheetsCount; }
        set { _drawingSheetsCount = value; }
    }

    internal string DrawingSheetFormat {
        get { return _drawingSheetFormat; }
        set {
            _drawingSheetFormat = value;
            try {
                _drawingSheetFormat = _drawingSheetFormat.Replace("k", "").Replace("DrawingSheetSize", "");
            } catch {
                _drawingSheetFormat = value;
            }
        }
    }

    internal string DrawingSheetOrientation {
        get { return _drawingSheetOrientation; }
        set {
            _drawingSheetOrientation = value;
            try {
                _drawingSheetOrientation = _drawingSheetOrientation.Replace("k", "").Replace("PageOrientation", "");
                if (_drawingSheetOrientation == "Portrait") _drawingSheetOrientation = "Vertikal";
                if (_drawingSheetOrientation == "Landscape") _drawingSheetOrientation = "Horizontal";
            } catch {
                _drawingSheetOrientation = value;
            }
        }
    }
}
