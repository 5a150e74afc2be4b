/*
 * Looks up the client's visible texts by key in a fixed table that holds one English and one
 * German string per key. The language is chosen once, when an instance is built, from the thread's
 * current UI culture. GetString indexes each pair with that choice and returns the key itself for
 * an unknown key, so a missing entry shows its key instead of failing.
 */
using System.Collections.Generic;
using System.Threading;

namespace PeldaRixDll
{
    /// <summary>The client's texts in English and German, following the current UI culture.</summary>
    public class Localization
    {
        /// <summary>
        /// The dictionary uses the default, case-sensitive comparer, so the mixed "Msg" and "msg"
        /// key spellings must be used exactly as written here.
        /// </summary>
        private static readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>
        {
            // key: { English, German }
            { "PlotCaption", new[] { "PeldaRix", "PeldaRix" } },
            { "MsgSelectServer", new[] { "Please select a job server.", "Bitte wählen Sie einen Job-Server aus." } },
            { "MsgActivatePrinterConfig", new[] { "Please activate a printer configuration first.", "Bitte aktivieren Sie zuerst eine Druckerkonfiguration." } },
            { "msgInvalidVaultFiles", new[] { "These Vault files can't be processed:", "Diese Vault-Dateien können nicht verarbeitet werden:" } },
            { "msgInvalidFiles", new[] { "These files are not valid drawings or can't be reached by the server:", "Diese Dateien sind keine gültigen Zeichnungen oder für den Server nicht erreichbar:" } },
            { "cmdIgnoreAndProceed", new[] { "Ignore and proceed", "Ignorieren und fortfahren" } },
            { "cmdCancelJob", new[] { "Cancel job", "Job abbrechen" } },
            { "tabPageFiles", new[] { "Files", "Dateien" } },
            { "MsgCouldNotWriteXML", new[] { "The job could not be written to the folder:", "Der Job konnte nicht in das Verzeichnis geschrieben werden:" } },
            { "MsgOpenFileError", new[] { "The file could not be opened.", "Die Datei konnte nicht geöffnet werden." } },
            { "MsgNoAssemblyFile", new[] { "Please select an assembly file.", "Bitte wählen Sie eine Baugruppendatei aus." } },
            { "MsgNoFileSelected", new[] { "No file is selected.", "Es ist keine Datei ausgewählt." } },
            { "MsgNoFilesSelected", new[] { "No files are selected.", "Es sind keine Dateien ausgewählt." } },
            { "cmdNext", new[] { "Send job", "Job senden" } },
            { "cmdNextStep", new[] { "Next step", "Weiter" } },
            { "Blätter", new[] { "Sheets", "Blätter" } },
            { "Format", new[] { "Format", "Format" } },
            { "Orientation", new[] { "Orientation", "Ausrichtung" } },
            { "DrawingFormat1", new[] { "Drawing format", "Zeichnungsformat" } },
            { "radBestFit", new[] { "Best fit", "Optimal einpassen" } },
            { "radActiveWindow", new[] { "Active window", "Aktives Fenster" } },
            { "radCustomScale", new[] { "Custom scale", "Benutzerdefinierter Maßstab" } },
            { "radModel1To1", new[] { "Model 1:1", "Modell 1:1" } },
            { "radDefaultPaperSource", new[] { "Default paper source", "Standard-Papierquelle" } },
        };

        /// <summary>
        /// 0 or 1: the index into each text array.
        /// </summary>
        private readonly int language;

        /// <summary>German when the current UI culture is German, else English.</summary>
        public Localization()
        {
            // Any culture whose two-letter language is "de" (de-DE, de-AT, de-CH) gives German. A
            // later change of culture on the thread does not affect an instance that already
            // exists.
            language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de" ? 1 : 0;
        }

        /// <summary>The text for a key; the key itself when there is none.</summary>
        public string GetString(string key)
        {
            string[] text;
            // With German chosen, "cmdNext" returns "Job senden"; an unknown key "Foo" returns
            // "Foo".
            return texts.TryGetValue(key, out text) ? text[language] : key;
        }
    }
}
