/*
 * Code-behind for the launcher window: it takes its view model as DataContext, handles minimizing,
 * counts presses on a hidden target to open the toolkit window, and re-adjusts screen position
 * after dragging ends.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System.Diagnostics.CodeAnalysis;
using FenvaRix.Avalonia.Utils;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class LauncherWindow : StyledWindow
{
    public LauncherWindow(LauncherViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private int _easterEggsClickCount;

    private void EasterEggs_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        _easterEggsClickCount++;
        // The count rises before the check, so the eleventh press triggers; presses one to ten do
        // nothing.
        if (_easterEggsClickCount <= 10)
        {
            return;
        }

        // Resetting means another eleven presses are needed to trigger again.
        _easterEggsClickCount = 0;
        WindowState = WindowState.Minimized;
        // If no toolkit command is set, nothing runs, but the window stays minimized.
        UICommands.ShowToolkitWindow?.Execute(null);
    }

    private void MinimizedButton_OnClick(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    protected override void AfterDraggablePanelPointerReleased()
    {
        // Runs once a drag of the draggable panel ends.
        this.CorrectScreenMargin();
    }
}
