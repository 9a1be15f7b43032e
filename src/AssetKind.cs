using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;

namespace SELMELIO.ScumLootConfigurator;

/// <summary>
/// Values follow declaration order, Node = 0 through SpecialPackage = 3.
/// </summary>
public enum AssetKind { Node, Item, FixedItem, SpecialPackage }
