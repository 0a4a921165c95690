/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class QrCodeLoginControl : UserControl
{
    public QrCodeLoginControl()
    {
        // Named child controls from the markup exist only after this call.
        InitializeComponent();
    }
}
