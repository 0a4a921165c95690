/*
 * Cloud variant of the binding view model that adds a flag for the invalid DF16 MSN screen.
 */
using System.Runtime.CompilerServices;
using AsyncImageLoader;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CalleLio.Device;
using CalleLio.ServiceDiscovery;

namespace FenvaRix.Avalonia.DF16BindingTools;

internal class DF16CloudViewModel : DF16BindingViewModelBase
{
    private bool _isInvalidDf16MsnViewVisible;
    public bool IsInvalidDf16MsnViewVisible
    {
        get => _isInvalidDf16MsnViewVisible;
        set=>SetProperty(ref _isInvalidDf16MsnViewVisible, value);
    }

    public override void Reset()
    {
        // The base reset runs first, and then the invalid MSN screen is hidden as well.
        base.Reset();
        IsInvalidDf16MsnViewVisible = false;
    }
}
