/*
 * User control that re-raises each call of CloudBindingButton_OnClick as the CloudBindingClick
 * event, with the control itself as sender.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia.DF16BindingTools;

public partial class CloudBindingHintControl : UserControl
{
    public CloudBindingHintControl()
    {
        InitializeComponent();
    }

    public event EventHandler? CloudBindingClick;

    private void CloudBindingButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The null-conditional call does nothing when no handler is subscribed.
        CloudBindingClick?.Invoke(this, EventArgs.Empty);
    }
}
