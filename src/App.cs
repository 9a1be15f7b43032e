/*
 * Starts the WPF app with one window that hosts the node editor over a repository at the detected
 * config root. A top button switches between German and English. It then refreshes the editor and
 * the title. Closing is cancelled whenever the editor's ConfirmLeave returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELMELIO.ScumLootConfigurator;

public sealed class App : Application
{
    [STAThread]
    public static void Main() => new App().Run(new MainWindow());
}

public sealed class MainWindow : Window
{
    public MainWindow()
    {
        var editor = new NodeEditorControl();
        editor.Initialize(new LootRepository(LootRepository.DetectConfigRoot()));
        var language = new Button { Content = "DE / EN", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8, 8, 8, 0) };
        language.Click += (_, _) =>
        {
            Localization.IsGerman = !Localization.IsGerman;
            editor.RefreshLanguage();
            Title = Localization.T("NodeEditor");
        };
        // The button is docked at the top, and the editor is added last, so the DockPanel's
        // default last-child fill gives the editor all remaining space.
        DockPanel.SetDock(language, Dock.Top);
        Content = new DockPanel { Children = { language, editor } };
        Title = Localization.T("NodeEditor");
        Closing += (_, e) => e.Cancel = !editor.ConfirmLeave();
    }
}
