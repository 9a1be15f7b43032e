/*
 * Plain data shapes passed between the repository and the editor: a zone with its folder and
 * corner coordinates, and name records for spawners, node files, item images and loot assets.
 */
namespace SELMELIO.ScumLootConfigurator;

public sealed class ZoneInfo
{
    public string Name { get; set; } = "";
    public string Folder { get; set; } = "";
    public double TopLeftX { get; set; }
    public double TopLeftY { get; set; }
    public double BottomRightX { get; set; }
    public double BottomRightY { get; set; }
}

public sealed record SpawnerEntry(string Name, bool IsOverride);

public sealed record NodeFileEntry(string Name, bool IsOverride);

public sealed record ItemImageEntry(string Name);

public sealed record AssetEntry(AssetKind Kind, string Name, string Rarity, string Source, IReadOnlyList<string>? NodeItems = null, IReadOnlyList<AssetEntry>? Children = null, bool IsOverride = false)
{
    /// <summary>
    /// The parameter is redeclared as an init property so that a null argument becomes an empty
    /// list, and readers never need a null check.
    /// </summary>
    public IReadOnlyList<string> NodeItems { get; init; } = NodeItems ?? [];
}
