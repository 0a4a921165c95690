/*
 * Avalonia user control whose constructor only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class JointLoginPanel : UserControl
{
    public JointLoginPanel()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
