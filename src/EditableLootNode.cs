using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace SELMELIO.ScumLootConfigurator;

/// <summary>
/// One node of a node file, editing the wrapped JSON object in place so that fields the editor
/// does not know are written back unchanged.
/// </summary>
public sealed class EditableLootNode : INotifyPropertyChanged
{
    private readonly Action markDirty;
    private bool isExpanded;

    public EditableLootNode(JsonObject json, EditableLootNode? parent, Action markDirty)
    {
        Json = json;
        Parent = parent;
        this.markDirty = markDirty;
        foreach (var child in (json["Children"] as JsonArray ?? []).OfType<JsonObject>())
            Children.Add(new EditableLootNode(child, this, markDirty));
    }

    public static EditableLootNode Create(string name, string rarity, EditableLootNode? parent, Action markDirty) =>
        new(new JsonObject { ["Name"] = name, ["Rarity"] = rarity }, parent, markDirty);

    public event PropertyChangedEventHandler? PropertyChanged;
    public JsonObject Json { get; }
    public EditableLootNode? Parent { get; }
    public ObservableCollection<EditableLootNode> Children { get; } = [];
    public string Name { get => Read(); set => Write(value); }
    public string Rarity { get => Read(); set => Write(value); }

    /// <summary>
    /// Tree state only: it is not written to the file and does not mark it dirty.
    /// </summary>
    public bool IsExpanded { get => isExpanded; set { isExpanded = value; Notify(); } }

    public void AddChild(EditableLootNode child)
    {
        if (Json["Children"] is not JsonArray children) Json["Children"] = children = [];
        children.Add(child.Json);
        Children.Add(child);
        markDirty();
    }

    public void RemoveChild(EditableLootNode child)
    {
        (Json["Children"] as JsonArray)?.Remove(child.Json);
        Children.Remove(child);
        markDirty();
    }

    private string Read([CallerMemberName] string key = "") => Json[key]?.GetValue<string>() ?? "";

    private void Write(string value, [CallerMemberName] string key = "")
    {
        Json[key] = value;
        Notify(key);
        markDirty();
    }

    private void Notify([CallerMemberName] string property = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}
