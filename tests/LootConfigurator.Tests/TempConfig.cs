namespace SELMELIO.ScumLootConfigurator.Tests;

/// <summary>
/// A config folder in a temporary directory, deleted when the test ends.
/// </summary>
public abstract class TempConfig : IDisposable
{
    protected string Root { get; } = Directory.CreateTempSubdirectory("loot-").FullName;
    protected LootRepository Repository => new(Root);

    protected void Write(string relativePath, string json)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, json);
    }

    public void Dispose() => Directory.Delete(Root, true);
}
