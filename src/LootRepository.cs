/*
 * Reads and writes the loot configuration as JSON files under a config root. Each Default folder
 * is paired with an Override folder, so the UI can show which spawner presets and node files have
 * local overrides. Zones are subfolders of the spawner override folder; each holds a Zones.json
 * rectangle and its own spawner overrides. Loads prefer the override file and fall back to the
 * default one, while saves go only to override locations through WriteSafe. LoadAssets combines
 * node trees, item ids and special package presets into one flat list.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SELMELIO.ScumLootConfigurator;

public sealed class LootRepository
{
    /// <summary>
    /// Indented output keeps saved override files readable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    public string ConfigRoot { get; }
    public string LootRoot => Path.Combine(ConfigRoot, "Loot");
    public string DefaultSpawners => Path.Combine(LootRoot, "Spawners", "Presets", "Default");
    public string OverrideRoot => Path.Combine(LootRoot, "Spawners", "Presets", "Override");
    public string DefaultNodes => Path.Combine(LootRoot, "Nodes", "Default");
    public string NodeOverrideRoot => Path.Combine(LootRoot, "Nodes", "Override");

    public LootRepository(string configRoot) => ConfigRoot = configRoot;

    /// <summary>
    /// Default location under the user's local application data; the constructor accepts any other
    /// root.
    /// </summary>
    public static string DetectConfigRoot() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SCUM", "Saved", "Config", "WindowsNoEditor");

    /// <summary>
    /// Each subfolder of OverrideRoot becomes a zone, sorted by folder name. Only the first entry
    /// of its Zones.json is read, and a missing or unreadable file yields a zone whose coordinates
    /// are all 0.
    /// </summary>
    public List<ZoneInfo> LoadZones()
    {
        // Creating the folder first keeps EnumerateDirectories from throwing when it does not
        // exist yet.
        Directory.CreateDirectory(OverrideRoot);
        var zones = new List<ZoneInfo>();
        foreach (var dir in Directory.EnumerateDirectories(OverrideRoot).OrderBy(Path.GetFileName))
        {
            var file = Path.Combine(dir, "Zones.json");
            var first = ReadObject(file)?["Zones"]?.AsArray().FirstOrDefault()?.AsObject();
            ParsePoint(first?["TopLeft"]?.GetValue<string>(), out var x1, out var y1);
            ParsePoint(first?["BottomRight"]?.GetValue<string>(), out var x2, out var y2);
            zones.Add(new ZoneInfo { Name = Path.GetFileName(dir), Folder = dir, TopLeftX = x1, TopLeftY = y1, BottomRightX = x2, BottomRightY = y2 });
        }
        return zones;
    }

    /// <summary>
    /// Every default preset starts as false, then each JSON file in the zone folder (or in
    /// OverrideRoot when zone is null) is set or added as true. Zones.json is skipped because it
    /// describes the zone rather than a spawner. Keys compare case-insensitively, so A.json in
    /// Default and a.json in the override folder become one entry.
    /// </summary>
    public List<SpawnerEntry> LoadSpawners(ZoneInfo? zone)
    {
        Directory.CreateDirectory(OverrideRoot);
        var isOverride = Directory.Exists(DefaultSpawners)
            ? Directory.EnumerateFiles(DefaultSpawners, "*.json", SearchOption.TopDirectoryOnly).ToDictionary(file => Path.GetFileNameWithoutExtension(file)!, _ => false, StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        var dir = zone?.Folder ?? OverrideRoot;
        if (Directory.Exists(dir))
            foreach (var file in Directory.EnumerateFiles(dir, "*.json", SearchOption.TopDirectoryOnly).Where(file => !Path.GetFileName(file).Equals("Zones.json", StringComparison.OrdinalIgnoreCase)))
                isOverride[Path.GetFileNameWithoutExtension(file)!] = true;
        return isOverride.OrderBy(pair => pair.Key).Select(pair => new SpawnerEntry(pair.Key, pair.Value)).ToList();
    }

    /// <summary>
    /// inherited is true when no override file exists, in which case the default preset is read. An
    /// empty object comes back if that file is also missing or unparsable.
    /// </summary>
    public JsonObject LoadSpawner(string name, ZoneInfo? zone, out bool inherited)
    {
        var local = Path.Combine(zone?.Folder ?? OverrideRoot, name + ".json");
        inherited = !File.Exists(local);
        return ReadObject(inherited ? Path.Combine(DefaultSpawners, name + ".json") : local) ?? [];
    }

    /// <summary>
    /// Writes only to the zone or override folder, so the Default presets stay untouched.
    /// </summary>
    public void SaveSpawner(string name, ZoneInfo? zone, JsonObject data)
    {
        var dir = zone?.Folder ?? OverrideRoot;
        Directory.CreateDirectory(dir);
        WriteSafe(Path.Combine(dir, name + ".json"), data);
    }

    /// <summary>
    /// Uses the same default-then-override merge as LoadSpawners, but for node files and without
    /// zones.
    /// </summary>
    public List<NodeFileEntry> LoadNodeFiles()
    {
        Directory.CreateDirectory(NodeOverrideRoot);
        var isOverride = Directory.Exists(DefaultNodes)
            ? Directory.EnumerateFiles(DefaultNodes, "*.json", SearchOption.TopDirectoryOnly).ToDictionary(file => Path.GetFileNameWithoutExtension(file)!, _ => false, StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        foreach (var file in Directory.EnumerateFiles(NodeOverrideRoot, "*.json", SearchOption.TopDirectoryOnly))
            isOverride[Path.GetFileNameWithoutExtension(file)!] = true;
        return isOverride.OrderBy(pair => pair.Key).Select(pair => new NodeFileEntry(pair.Key, pair.Value)).ToList();
    }

    public JsonObject LoadNodeFile(string name, out bool inherited)
    {
        var local = Path.Combine(NodeOverrideRoot, name + ".json");
        inherited = !File.Exists(local);
        // When neither file can be read, this returns a skeleton root node with an empty Children
        // array.
        return ReadObject(inherited ? Path.Combine(DefaultNodes, name + ".json") : local) ?? new JsonObject { ["Name"] = "ItemLootTreeNodes", ["Rarity"] = "Abundant", ["Children"] = new JsonArray() };
    }

    public void SaveNodeFile(string name, JsonObject data)
    {
        Directory.CreateDirectory(NodeOverrideRoot);
        WriteSafe(Path.Combine(NodeOverrideRoot, name + ".json"), data);
    }

    /// <summary>
    /// Ids come only from the default item parameters. Blank ids are dropped, and ids differing
    /// only in case collapse to the first one seen.
    /// </summary>
    public List<string> LoadItemIds()
    {
        var ids = new List<string>();
        var items = ReadObject(Path.Combine(LootRoot, "Items", "Default", "Parameters.json"))?["Parameters"]?.AsArray() ?? [];
        foreach (var item in items)
        {
            var id = item?["Id"]?.GetValue<string>();
            if (!string.IsNullOrWhiteSpace(id)) ids.Add(id);
        }
        return ids.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(id => id).ToList();
    }

    /// <summary>
    /// The list holds node trees first, then items, then special packages.
    /// </summary>
    public List<AssetEntry> LoadAssets()
    {
        var assets = new List<AssetEntry>();
        foreach (var file in LoadNodeFiles())
        {
            // LoadNodeFile falls back to Default, so each tree shows the file that is actually in
            // effect.
            var root = LoadNodeFile(file.Name, out _);
            assets.Add(BuildNodeTree(root, "", file.Name, file.IsOverride));
        }
        foreach (var id in LoadItemIds())
            assets.Add(new AssetEntry(AssetKind.Item, id, "", "Default items"));
        if (Directory.Exists(DefaultSpawners))
            foreach (var file in Directory.EnumerateFiles(DefaultSpawners, "Special_Packages*.json").OrderBy(Path.GetFileName))
                assets.Add(new AssetEntry(AssetKind.SpecialPackage, Path.GetFileNameWithoutExtension(file), "", "Special package"));
        return assets;
    }

    public ZoneInfo CreateZone(string name, double x1, double y1, double x2, double y2)
    {
        // Each disallowed character becomes '-', for example "My Zone!" becomes "My-Zone-". The
        // following check therefore fires only for empty or whitespace input.
        name = Regex.Replace(name.Trim(), "[^A-Za-z0-9_-]", "-");
        if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException(Localization.IsGerman ? "Bitte einen gültigen Zonennamen eingeben." : "Please enter a valid zone name.");
        // An existing folder with the same name is reused, and its Zones.json is overwritten after
        // a .bak copy.
        var folder = Path.Combine(OverrideRoot, name);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, "Zones.json");
        // Invariant "0.###" gives text such as "X=1234.5 Y=-10", which ParsePoint reads back;
        // digits past the third decimal are rounded.
        var data = new JsonObject { ["Zones"] = new JsonArray(new JsonObject
        {
            ["TopLeft"] = FormattableString.Invariant($"X={x1:0.###} Y={y1:0.###}"),
            ["BottomRight"] = FormattableString.Invariant($"X={x2:0.###} Y={y2:0.###}")
        }) };
        WriteSafe(path, data);
        return new ZoneInfo { Name = name, Folder = folder, TopLeftX = x1, TopLeftY = y1, BottomRightX = x2, BottomRightY = y2 };
    }

    /// <summary>
    /// Builds dotted paths recursively, so root "A" with child "B" gives "A.B". NodeItems is the
    /// sorted, distinct union of the descendants' leaf names, and a named childless node counts as
    /// its own item.
    /// </summary>
    private static AssetEntry BuildNodeTree(JsonObject node, string parent, string source, bool isOverride)
    {
        var name = node["Name"]?.GetValue<string>() ?? "";
        var path = string.IsNullOrEmpty(parent) ? name : parent + "." + name;
        var children = (node["Children"]?.AsArray().OfType<JsonObject>() ?? [])
            .Select(child => BuildNodeTree(child, path, source, isOverride)).ToList();
        var items = children.SelectMany(child => child.NodeItems).ToList();
        if (children.Count == 0 && !string.IsNullOrWhiteSpace(name)) items.Add(name);
        var leafItems = items.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x).ToList();
        return new AssetEntry(AssetKind.Node, path, node["Rarity"]?.GetValue<string>() ?? "", source, NodeItems: leafItems, Children: children, IsOverride: isOverride);
    }

    /// <summary>
    /// A missing file, a parse error or a non-object root all return null, letting each caller
    /// apply its own fallback.
    /// </summary>
    private static JsonObject? ReadObject(string path) { try { return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))?.AsObject() : null; } catch { return null; } }

    /// <summary>
    /// The current file is first copied to .bak, then the new content goes to .tmp and is moved
    /// over the target. A failed write therefore leaves the previous file in place.
    /// </summary>
    private static void WriteSafe(string path, JsonObject data)
    {
        if (File.Exists(path)) File.Copy(path, path + ".bak", true);
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, data.ToJsonString(JsonOptions));
        File.Move(tmp, path, true);
    }

    private static void ParsePoint(string? text, out double x, out double y)
    {
        x = y = 0;
        if (string.IsNullOrWhiteSpace(text)) return;
        // Expects "X=<num> Y=<num>". If the text does not match or a number fails to parse, that
        // coordinate stays 0.
        var match = Regex.Match(text, @"X=([-\d.]+)\s+Y=([-\d.]+)");
        if (match.Success) { double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x); double.TryParse(match.Groups[2].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y); }
    }
}
