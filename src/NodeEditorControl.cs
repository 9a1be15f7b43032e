/*
 * Provides a WPF panel for editing loot-tree node files. Initialize loads file names and item ids
 * from the repository, the search boxes filter them into the bound lists, and picking a file
 * builds an EditableLootNode tree shown in EditTree. The name box, rarity box, add, remove and
 * item double-click all change the selected node. Each node created here reports changes through
 * MarkDirty, which the loading flag silences while the code itself updates controls. ConfirmLeave
 * guards file switches with save, discard or cancel, and SaveCurrent writes the root's JSON back
 * and refreshes the file list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Globalization;
using System.Windows.Media;

namespace SELMELIO.ScumLootConfigurator;

public partial class NodeEditorControl : UserControl
{
    private LootRepository? repository;
    private NodeFileEntry? currentFile;
    private EditableLootNode? root;
    private EditableLootNode? selected;
    /// <summary>
    /// Set while the code itself fills controls or builds a tree, so change handlers and MarkDirty
    /// ignore the events this raises.
    /// </summary>
    private bool loading;
    /// <summary>
    /// True after any node edit since the last load or save; read by HasUnsavedChanges and
    /// ConfirmLeave.
    /// </summary>
    private bool dirty;
    private readonly ObservableCollection<NodeFileEntry> visibleFiles = new();
    private readonly ObservableCollection<ItemImageEntry> visibleItems = new();
    /// <summary>
    /// Full unfiltered lists; visibleFiles and visibleItems are the filtered views bound to the UI.
    /// </summary>
    private List<NodeFileEntry> allFiles = new();
    private List<string> allItems = new();

    public NodeEditorControl()
    {
        InitializeComponent();
        FileList.ItemsSource = visibleFiles;
        ItemList.ItemsSource = visibleItems;
    }

    private static string L(string de, string en) => Localization.IsGerman ? de : en;
    public bool HasUnsavedChanges => dirty;
    /// <summary>
    /// Until this runs, repository is null, so loading, saving and file selection return early.
    /// </summary>
    public void Initialize(LootRepository value)
    {
        repository = value;
        allFiles = repository.LoadNodeFiles();
        allItems = repository.LoadItemIds();
        ApplyFileFilter();
        ApplyItemFilter();
    }

    public void RefreshLanguage()
    {
        ApplyFileFilter();
        ApplyItemFilter();
        if (currentFile is null) EditorTitle.Text = Localization.T("SelectNodeFile");
    }

    /// <summary>
    /// Returns true when the caller may move on: nothing unsaved, a successful save, or discard.
    /// Cancel or a failed save returns false.
    /// </summary>
    public bool ConfirmLeave()
    {
        if (!dirty) return true;
        var answer = MessageBox.Show(Localization.IsGerman
            ? $"Die Änderungen an '{currentFile?.Name}' sind noch nicht gespeichert.\n\nJa = speichern\nNein = verwerfen\nAbbrechen = im Node Editor bleiben"
            : $"Changes to '{currentFile?.Name}' have not been saved.\n\nYes = save\nNo = discard\nCancel = remain in Node Editor",
            Localization.T("UnsavedChanges"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (answer == MessageBoxResult.Cancel) return false;
        if (answer == MessageBoxResult.Yes) return SaveCurrent();
        // Discarding reloads the file, so the tree matches the stored data again and dirty is
        // cleared.
        if (currentFile is not null) LoadFile(currentFile); // discard
        return true;
    }

    private void FileSearch_Changed(object sender, TextChangedEventArgs e) => ApplyFileFilter();
    private void ItemSearch_Changed(object sender, TextChangedEventArgs e) => ApplyItemFilter();

    private void ApplyFileFilter()
    {
        // The null-conditional reads cover calls made before the search box exists; an empty query
        // matches every file.
        var query = FileSearch?.Text?.Trim() ?? "";
        visibleFiles.Clear();
        foreach (var file in allFiles.Where(x => x.Name.Contains(query, StringComparison.OrdinalIgnoreCase)))
            visibleFiles.Add(file);
    }

    private void ApplyItemFilter()
    {
        var query = ItemSearch?.Text?.Trim() ?? "";
        visibleItems.Clear();
        // Caps the list at 750. Hitting exactly 750 shows the narrow-search hint, even when there
        // were exactly 750 matches.
        foreach (var item in allItems.Where(x => x.Contains(query, StringComparison.OrdinalIgnoreCase)).Take(750))
            visibleItems.Add(new ItemImageEntry(item));
        ItemCount.Text = $"{visibleItems.Count:n0} {Localization.T("Matches")}" + (visibleItems.Count == 750 ? " · " + Localization.T("NarrowSearch") : "");
    }

    private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes raised by the code itself, such as LoadFile setting
        // SelectedItem.
        if (loading || FileList.SelectedItem is not NodeFileEntry entry || repository is null) return;
        // On cancel or a failed save, the old file is reselected under loading so this handler
        // does not run again.
        if (currentFile is not null && !ConfirmLeave())
        {
            loading = true;
            FileList.SelectedItem = currentFile;
            loading = false;
            return;
        }
        LoadFile(entry);
    }

    private void LoadFile(NodeFileEntry entry)
    {
        if (repository is null) return;
        loading = true;
        currentFile = entry;
        // The out flag only decides whether the inherited badge is shown.
        var json = repository.LoadNodeFile(entry.Name, out var inherited);
        // Built while loading is set, so any MarkDirty calls during construction leave dirty
        // false.
        root = new EditableLootNode(json, null, MarkDirty) { IsExpanded = true };
        EditTree.ItemsSource = new[] { root };
        // Selects the matching filtered entry, or nothing if the filter hides it.
        FileList.SelectedItem = visibleFiles.FirstOrDefault(x => x.Name.Equals(entry.Name, StringComparison.OrdinalIgnoreCase));
        EditorTitle.Text = entry.Name + ".json";
        InheritedBadge.Visibility = inherited ? Visibility.Visible : Visibility.Collapsed;
        dirty = false;
        selected = null;
        ShowSelected();
        loading = false;
    }

    private void NewFile_Click(object sender, RoutedEventArgs e)
    {
        if (!ConfirmLeave()) return;
        var name = Microsoft.VisualBasic.Interaction.InputBox(L("Dateiname ohne .json:", "File name without .json:"), Localization.T("NewNodeFile"), "CustomNodes").Trim();
        if (string.IsNullOrWhiteSpace(name)) return;
        // Each character not allowed in file names becomes '_', so "My:Nodes" becomes "My_Nodes".
        name = new string(name.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '_' : ch).ToArray());

        // The new file exists only in memory until saved, which is why dirty is set to true below.
        currentFile = new NodeFileEntry(name, false);
        root = EditableLootNode.Create("ItemLootTreeNodes", "Abundant", null, MarkDirty);
        root.IsExpanded = true;
        EditTree.ItemsSource = new[] { root };
        EditorTitle.Text = name + ".json";
        InheritedBadge.Visibility = Visibility.Visible;
        dirty = true;
        selected = root;
        ShowSelected();
    }

    private void EditTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        selected = e.NewValue as EditableLootNode;
        ShowSelected();
    }

    /// <summary>
    /// Fills the fields under loading, so their change handlers do not write the values back into
    /// the node.
    /// </summary>
    private void ShowSelected()
    {
        loading = true;
        NameBox.IsEnabled = RarityBox.IsEnabled = selected is not null;
        NameBox.Text = selected?.Name ?? "";
        if (selected is not null)
            RarityBox.SelectedItem = RarityBox.Items.Cast<ComboBoxItem>().FirstOrDefault(x => x.Content?.ToString() == selected.Rarity);
        loading = false;
    }

    private void NameBox_Changed(object sender, TextChangedEventArgs e)
    {
        if (loading || selected is null) return;
        selected.Name = NameBox.Text.Trim();
    }

    private void RarityBox_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (loading || selected is null || RarityBox.SelectedItem is not ComboBoxItem item) return;
        selected.Rarity = item.Content?.ToString() ?? "Common";
    }

    private void AddGroup_Click(object sender, RoutedEventArgs e)
    {
        // With no node selected, new groups go under the root.
        var parent = selected ?? root;
        if (parent is null) return;
        parent.AddChild(EditableLootNode.Create(L("NeueGruppe", "NewGroup"), "Common", parent, MarkDirty));
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        // Covers both no selection and the root, which has no parent.
        if (selected?.Parent is null)
        {
            MessageBox.Show(Localization.T("RootCannotRemove"), Localization.T("NodeEditor"));
            return;
        }
        selected.Parent.RemoveChild(selected);
        // Selection moves to the parent, and Items.Refresh re-renders the tree from its data.
        selected = selected.Parent;
        EditTree.Items.Refresh();
        ShowSelected();
    }

    private void ItemList_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (ItemList.SelectedItem is not ItemImageEntry item) return;
        var parent = selected ?? root;
        if (parent is null) return;
        // New item nodes take the rarity chosen in the rarity box, falling back to Common.
        var rarity = RarityBox.SelectedItem is ComboBoxItem r ? r.Content?.ToString() ?? "Common" : "Common";
        parent.AddChild(EditableLootNode.Create(item.Name, rarity, parent, MarkDirty));
    }

    /// <summary>
    /// Handed to each node created here as its change callback.
    /// </summary>
    private void MarkDirty() { if (!loading) dirty = true; }
    private void Save_Click(object sender, RoutedEventArgs e) => SaveCurrent();

    private bool SaveCurrent()
    {
        if (repository is null || currentFile is null || root is null) return false;
        try
        {
            repository.SaveNodeFile(currentFile.Name, root.Json);
            dirty = false;
            InheritedBadge.Visibility = Visibility.Collapsed;
            // Reloads the list so a newly created file appears, then replaces currentFile with the
            // repository's entry. First throws if that name is absent, and the catch then reports
            // it as a save error.
            allFiles = repository.LoadNodeFiles();
            ApplyFileFilter();
            currentFile = allFiles.First(x => x.Name.Equals(currentFile.Name, StringComparison.OrdinalIgnoreCase));
            // Selection is set under loading so FileList_SelectionChanged does not reload the
            // file.
            loading = true;
            FileList.SelectedItem = visibleFiles.FirstOrDefault(x => x.Name.Equals(currentFile.Name, StringComparison.OrdinalIgnoreCase));
            loading = false;
            MessageBox.Show(Localization.T("NodeOverrideSaved"), "Green Raven");
            return true;
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, Localization.T("SaveNodeOverride")); return false; }
    }

    private void Reload_Click(object sender, RoutedEventArgs e)
    {
        if (currentFile is null) return;
        // With unsaved edits, only an explicit Yes goes on to reload.
        if (dirty && MessageBox.Show(Localization.T("DiscardQuestion"), Localization.T("ReloadDiscard"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        LoadFile(currentFile);
    }
}

public sealed class RarityBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The converter parameter "Background" selects the translucent variant.
        bool background = string.Equals(parameter?.ToString(), "Background", StringComparison.OrdinalIgnoreCase);
        // Spaces are removed and case is lowered, so "Very Rare" matches veryrare; null or unknown
        // values fall to the default colour.
        string key = value?.ToString()?.Replace(" ", "").ToLowerInvariant() ?? "";
        var color = key switch
        {
            "abundant" => "#AAB8B3",
            "common" => "#78D66A",
            "uncommon" => "#4FC8D8",
            "rare" => "#6E8DFF",
            "veryrare" => "#B36CFF",
            "extremelyrare" => "#FF6385",
            "garantiert" => "#F0C75E",
            _ => "#A9BDB6"
        };
        var c = (Color)ColorConverter.ConvertFromString(color);
        if (!background) return new SolidColorBrush(c);
        // Keeps the rarity colour but with an alpha of 42 out of 255, giving a faint tint.
        return new SolidColorBrush(Color.FromArgb(42, c.R, c.G, c.B));
    }
    /// <summary>
    /// One-way only: conversion back is never applied.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
}
