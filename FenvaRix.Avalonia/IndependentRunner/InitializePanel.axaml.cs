/*
 * Defines an Avalonia user control whose constructor builds its content from the paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class InitializePanel : UserControl
{
    public InitializePanel()
    {
        InitializeComponent();
    }
}
