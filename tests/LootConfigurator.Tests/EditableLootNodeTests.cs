/*
 * Loads a node file through the repository, wraps it in editable nodes and makes a batch of edits.
 * It then saves the file and reloads it. The test checks that fields the editor does not know,
 * such as Version and Note, survive. It also checks that every edit reports a change and that the
 * asset view reflects the edited tree.
 */
using System.Text.Json.Nodes;

namespace SELMELIO.ScumLootConfigurator.Tests;

public sealed class EditableLootNodeTests : TempConfig
{
    [Fact]
    public void EditsOfANodeFileAreSavedWithOtherFieldsKept()
    {
        Write("Loot/Nodes/Default/Weapons.json", """
            {"Name":"ItemLootTreeNodes","Rarity":"Abundant","Version":3,"Children":[
              {"Name":"Pistols","Rarity":"Rare","Note":"keep","Children":[{"Name":"M9","Rarity":"Rare"},{"Name":"Deagle","Rarity":"Common"}]}]}
            """);
        var repository = Repository;
        var changes = 0;
        // Setting IsExpanded in the initializer neither counts as a change nor reaches the pistols
        // listener attached below.
        var root = new EditableLootNode(repository.LoadNodeFile("Weapons", out _), null, () => changes++) { IsExpanded = true };
        var pistols = root.Children.Single();
        var notified = new List<string?>();
        pistols.PropertyChanged += (_, e) => notified.Add(e.PropertyName);

        pistols.Name = "Handguns";
        pistols.Children[0].Rarity = "VeryRare";
        var rifles = EditableLootNode.Create("Rifles", "Common", root, () => changes++);
        root.AddChild(rifles);
        rifles.AddChild(EditableLootNode.Create("AK47", "Uncommon", rifles, () => changes++));
        pistols.RemoveChild(pistols.Children[1]);
        repository.SaveNodeFile("Weapons", root.Json);

        // The five changes are the rename, the rarity edit, the two AddChild calls and the
        // RemoveChild; Create and IsExpanded do not call the callback.
        Assert.Equal(5, changes);
        // Only "Name" arrives because the rarity edit is on the child node M9, and child adds and
        // removes raise collection events rather than PropertyChanged.
        Assert.Equal(["Name"], notified);
        Assert.Equal(["Handguns", "Rifles"], root.Children.Select(child => child.Name));
        var saved = repository.LoadNodeFile("Weapons", out var inherited);
        Assert.False(inherited);
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse("""
            {"Name":"ItemLootTreeNodes","Rarity":"Abundant","Version":3,"Children":[
              {"Name":"Handguns","Rarity":"Rare","Note":"keep","Children":[{"Name":"M9","Rarity":"VeryRare"}]},
              {"Name":"Rifles","Rarity":"Common","Children":[{"Name":"AK47","Rarity":"Uncommon"}]}]}
            """), saved));
        var tree = repository.LoadAssets().Single();
        // Deagle was removed and AK47 added, so the sorted leaf items are AK47 and M9.
        Assert.Equal(["AK47", "M9"], tree.NodeItems);
        // Asset children are named by their dotted path from the root name.
        Assert.Equal(["ItemLootTreeNodes.Handguns", "ItemLootTreeNodes.Rifles"], tree.Children!.Select(child => child.Name));
    }
}
