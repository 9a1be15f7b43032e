/*
 * Exercises LootRepository against a temporary config folder. It covers zone creation and loading,
 * spawner and node file lookup with fallback to Default, cleanup of item ids, and the combined
 * asset list.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace SELMELIO.ScumLootConfigurator.Tests;

public sealed class LootRepositoryTests : TempConfig
{
    /// <summary>
    /// Spawner presets sit below this prefix, in Default and Override subfolders.
    /// </summary>
    private const string Spawners = "Loot/Spawners/Presets/";

    [Fact]
    public void CreateZoneWritesFolderAndBackupAndLoadsBack()
    {
        var repository = Repository;
        // Creating the same zone twice makes the second call overwrite an existing Zones.json, and
        // the test expects a .bak copy to be left beside it.
        repository.CreateZone("North Base!", 0, 0, 0, 0);
        var zone = repository.CreateZone("North Base!", 1.5, -2, 3, 4.25);
        // A folder without a Zones.json is still expected to list as a zone, with its coordinates
        // read as 0.
        Directory.CreateDirectory(Path.Combine(repository.OverrideRoot, "Empty"));

        // The space and the '!' are each expected to become '-'.
        Assert.Equal("North-Base-", zone.Name);
        Assert.True(File.Exists(Path.Combine(zone.Folder, "Zones.json.bak")));
        var zones = repository.LoadZones();
        // Zones are expected in name order.
        Assert.Equal(["Empty", "North-Base-"], zones.Select(z => z.Name));
        Assert.Equal(0, zones[0].TopLeftX);
        Assert.Equal((1.5, -2.0, 3.0, 4.25), (zones[1].TopLeftX, zones[1].TopLeftY, zones[1].BottomRightX, zones[1].BottomRightY));
        // A name that is only whitespace is expected to be rejected.
        Assert.Throws<InvalidOperationException>(() => repository.CreateZone("  ", 0, 0, 0, 0));
    }

    [Fact]
    public void CreateZoneInGermanCultureLoadsBackTheSamePoints()
    {
        var before = CultureInfo.CurrentCulture;
        try
        {
            // German culture writes 1.5 as "1,5". Loading back 1.5 therefore shows that writing
            // and parsing the points do not depend on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Repository.CreateZone("North", 1.5, 2, 3, 4);
            Assert.Equal(1.5, Repository.LoadZones().Single().TopLeftX);
        }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public void SpawnersListOverridesAndLoadWithFallback()
    {
        Write(Spawners + "Default/A.json", """{"From":"default A"}""");
        Write(Spawners + "Default/B.json", """{"From":"default B"}""");
        Write(Spawners + "Override/B.json", """{"From":"override B"}""");
        // C holds broken JSON and Zones.json is not a spawner. The test expects C to be listed but
        // to load as an empty object, and Zones.json not to be listed.
        Write(Spawners + "Override/C.json", "{ broken");
        Write(Spawners + "Override/Zones.json", "{}");
        var repository = Repository;
        var zone = repository.CreateZone("East", 0, 0, 1, 1);
        repository.SaveSpawner("A", zone, new JsonObject { ["From"] = "zone A" });

        // Without a zone, A exists only in Default and so is not an override, while B and C come
        // from Override.
        Assert.Equal([new("A", false), new("B", true), new("C", true)], repository.LoadSpawners(null));
        // The zone view is expected to lay the zone folder over Default only. A is then an
        // override, B is not, and C, which exists only in Override, is absent.
        Assert.Equal([new SpawnerEntry("A", true), new("B", false)], repository.LoadSpawners(zone));
        Assert.Equal("override B", repository.LoadSpawner("B", null, out var inherited)["From"]!.GetValue<string>());
        Assert.False(inherited);
        Assert.Equal("default A", repository.LoadSpawner("A", null, out inherited)["From"]!.GetValue<string>());
        // The inherited flag is set when the content came from the Default folder.
        Assert.True(inherited);
        Assert.Equal("zone A", repository.LoadSpawner("A", zone, out inherited)["From"]!.GetValue<string>());
        Assert.False(inherited);
        Assert.Empty(repository.LoadSpawner("C", null, out _));
        Assert.Empty(repository.LoadSpawner("Missing", null, out _));
    }

    [Fact]
    public void NodeFilesPreferOverrideAndSaveReadsBack()
    {
        Write("Loot/Nodes/Default/Weapons.json", """{"Name":"Default weapons"}""");
        Write("Loot/Nodes/Default/Food.json", """{"Name":"Default food"}""");
        Write("Loot/Nodes/Override/Food.json", """{"Name":"Override food"}""");
        var repository = Repository;

        Assert.Equal([new("Food", true), new NodeFileEntry("Weapons", false)], repository.LoadNodeFiles());
        Assert.Equal("Override food", repository.LoadNodeFile("Food", out var inherited)["Name"]!.GetValue<string>());
        Assert.False(inherited);
        // A missing node file is expected to yield a fresh tree named ItemLootTreeNodes with an
        // empty Children array, marked as inherited.
        var empty = repository.LoadNodeFile("Nowhere", out inherited);
        Assert.True(inherited);
        Assert.Equal("ItemLootTreeNodes", empty["Name"]!.GetValue<string>());
        Assert.Empty(empty["Children"]!.AsArray());

        repository.SaveNodeFile("Weapons", new JsonObject { ["Name"] = "Saved weapons" });
        Assert.Equal("Saved weapons", repository.LoadNodeFile("Weapons", out inherited)["Name"]!.GetValue<string>());
        Assert.False(inherited);
    }

    [Fact]
    public void ItemIdsDropBlanksCollapseCaseAndSort()
    {
        // Blank and missing ids are expected to be dropped, and APPLE to fold into Apple, leaving
        // three sorted ids.
        Write("Loot/Items/Default/Parameters.json", """{"Parameters":[{"Id":"Cherry"},{"Id":" "},{"Id":"Apple"},{},{"Id":"APPLE"},{"Id":"Banana"}]}""");
        Assert.Equal(["Apple", "Banana", "Cherry"], Repository.LoadItemIds());
    }

    [Fact]
    public void AssetsHoldNodePathsItemsAndSpecialPackages()
    {
        // Only the leaves of the tree count as items. The test expects M9 and m9 to fold into one,
        // giving Deagle and M9, with Pistols and the root left out.
        Write("Loot/Nodes/Default/Weapons.json", """
            {"Name":"ItemLootTreeNodes","Rarity":"Abundant","Children":[
              {"Name":"Pistols","Rarity":"Rare","Children":[{"Name":"M9","Rarity":"Rare"},{"Name":"m9"},{"Name":"Deagle"}]}]}
            """);
        Write("Loot/Items/Default/Parameters.json", """{"Parameters":[{"Id":"Apple"}]}""");
        // Only the spawner with the Special_Packages_ prefix is expected to appear as a special
        // package; Ordinary is not.
        Write(Spawners + "Default/Special_Packages_Airdrop.json", "{}");
        Write(Spawners + "Default/Ordinary.json", "{}");

        var assets = Repository.LoadAssets();
        var tree = assets[0];
        Assert.Equal(("ItemLootTreeNodes", "Weapons", false), (tree.Name, tree.Source, tree.IsOverride));
        Assert.Equal(["Deagle", "M9"], tree.NodeItems);
        var pistols = tree.Children!.Single();
        Assert.Equal(("ItemLootTreeNodes.Pistols", "Rare"), (pistols.Name, pistols.Rarity));
        Assert.Equal("ItemLootTreeNodes.Pistols.M9", pistols.Children![0].Name);
        // The expected order is node trees first, then items, then special packages.
        Assert.Equal([new AssetEntry(AssetKind.Item, "Apple", "", "Default items"), new AssetEntry(AssetKind.SpecialPackage, "Special_Packages_Airdrop", "", "Special package")], assets.Skip(1));
    }
}
