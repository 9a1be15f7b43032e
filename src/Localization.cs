/*
 * Looks up UI texts by key, with one German and one English string per key. A single static flag
 * picks the language for the whole process. The flag is set from the UI culture when the class is
 * first used and can be flipped at run time. Flipping it does not repaint anything by itself, so
 * callers must refresh what is shown.
 */
using System.Globalization;

namespace SELMELIO.ScumLootConfigurator;

public static class Localization
{
    /// <summary>
    /// Each key carries a (German, English) pair, so a new text needs both strings to show
    /// correctly in both languages.
    /// </summary>
    private static readonly Dictionary<string, (string De, string En)> Texts = new()
    {
        ["SelectNodeFile"] = ("Node-Datei auswählen", "Select a node file"),
        ["UnsavedChanges"] = ("Ungespeicherte Änderungen", "Unsaved changes"),
        ["Matches"] = ("Treffer", "Matches"),
        ["NarrowSearch"] = ("Suche eingrenzen, um weitere zu sehen", "narrow the search to see more"),
        ["NewNodeFile"] = ("Neue Node-Datei", "New node file"),
        ["RootCannotRemove"] = ("Der Wurzelknoten kann nicht entfernt werden.", "The root node cannot be removed."),
        ["NodeEditor"] = ("Node Editor", "Node Editor"),
        ["NodeOverrideSaved"] = ("Node-Override gespeichert.", "Node override saved."),
        ["SaveNodeOverride"] = ("Node-Override speichern", "Save node override"),
        ["DiscardQuestion"] = ("Ungespeicherte Änderungen verwerfen und die Datei neu laden?", "Discard unsaved changes and reload the file?"),
        ["ReloadDiscard"] = ("Neu laden und verwerfen", "Reload and discard"),
    };

    /// <summary>
    /// Any German UI culture, such as de-DE or de-AT, yields the two-letter code "de" and so starts
    /// in German.
    /// </summary>
    public static bool IsGerman { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";

    /// <summary>
    /// Returns the text for the current language, or the key itself when it is unknown.
    /// </summary>
    public static string T(string key) => Texts.TryGetValue(key, out var text) ? IsGerman ? text.De : text.En : key;
}
