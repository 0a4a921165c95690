/*
 * Avalonia user control whose content comes from paired markup.
 */
using Avalonia.Controls;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class LoadingAnimation : UserControl
{
    public LoadingAnimation()
    {
        // Loads that markup; without it the control stays empty.
        InitializeComponent();
    }
}
