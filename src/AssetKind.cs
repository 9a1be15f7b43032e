/*
 * Declares the four asset kinds that the configurator tells apart.
 */
namespace SELMELIO.ScumLootConfigurator;

public enum AssetKind { Node, Item, FixedItem, SpecialPackage }
