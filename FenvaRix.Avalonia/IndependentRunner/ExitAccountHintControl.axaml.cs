/*
 * Confirmation panel for logging out: Cancel only hides it, while Logout hides it and then runs
 * the shared logout command, if one is set.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class ExitAccountHintControl : UserControl
{
    public ExitAccountHintControl()
    {
        InitializeComponent();
    }

    private void CancelButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // SetCurrentValue hides the control without replacing any binding on IsVisible.
        SetCurrentValue(IsVisibleProperty, false);
    }

    private void LogoutButton_OnClick(object? sender, RoutedEventArgs e)
    {
        SetCurrentValue(IsVisibleProperty, false);
        UICommands.Logout?.Execute(null);
    }
}
