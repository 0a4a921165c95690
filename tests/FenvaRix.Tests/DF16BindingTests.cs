/*
 * Binds, checks and unbinds a DF16 through the DF16BindingProvider of a ToolkitProvider built on
 * the ClassroomNetwork's services. Each test first looks up the box's endpoint or sets up a
 * binding in the cloud through the network's Cloud object. It then checks both the cloud's
 * Bindings map and the local binding record read from IDeviceService. Dispose tears down the
 * network after each test.
 */
using CalleLio.Device;
using FenvaRix.Avalonia.DF16BindingTools;
using FenvaRix.Avalonia.Toolkit;
using Microsoft.Extensions.DependencyInjection;

namespace FenvaRix.Tests;

/// <summary>
/// DF16 binding (issue 12) through the toolkit's <see cref="DF16BindingProvider"/> as the program builds it, against
/// the device-report cloud stand-in that the settings point at; the edge box stand-in is the DF16 the cloud knows.
/// </summary>
public sealed class DF16BindingTests : IDisposable
{
    /// <summary>
    /// Built with bindDF16 false, so each test starts with no binding and sets up only the one it
    /// needs.
    /// </summary>
    private readonly ClassroomNetwork _network = new(bindDF16: false);
    private readonly DF16BindingProvider _provider;

    public DF16BindingTests()
    {
        // ActivatorUtilities fills the ToolkitProvider constructor from the network's service
        // provider, so the binding provider uses the same services the assertions read.
        _provider = ActivatorUtilities.CreateInstance<ToolkitProvider>(_network.Services).BindingProvider;
    }

    private IDeviceService Device => _network.Services.GetRequiredService<IDeviceService>();

    [Fact]
    public async Task Bind_CloudFoundDF16_IsBoundInTheCloudAndLocally()
    {
        // The endpoint passed to BindDF16Async is the one the cloud lists for the box's Msn.
        var endPoint = (await _provider.GetCloudServiceEndPointListAsync(_network.Box.Msn)).Data;

        var response = await _provider.BindDF16Async(endPoint!, "pc-1", true);

        Assert.True(response.Success, response.Message);
        Assert.Equal("pc-1", _network.Cloud.Bindings[_network.Box.Msn]);
        var local = Device.GetDFDeviceBindingInfo();
        Assert.Equal((_network.Box.Msn, "pc-1", true), (local.Df16Msn, local.AssociatedIotDeviceId, local.IsCloudDf16));
    }

    [Fact]
    public async Task Bind_RefusedByTheCloud_LeavesNoLocalBinding()
    {
        var endPoint = (await _provider.GetCloudServiceEndPointListAsync(_network.Box.Msn)).Data;

        // A null device id is expected to make the cloud refuse the bind, and the local record
        // must then stay unbound.
        var response = await _provider.BindDF16Async(endPoint!, null!, true);

        Assert.False(response.Success);
        Assert.False(Device.GetDFDeviceBindingInfo().HasDf16Bound);
    }

    [Fact]
    public async Task CheckBoundOtherDevice_ListsOnlyTheOtherSites()
    {
        _network.Cloud.Bind(_network.Box.Msn, "pc-other");

        // The same cloud binding is queried from two device ids: from "pc-1" it shows up as
        // another site, while from "pc-other" the list is empty.
        var fromHere = await _provider.CheckHasDF16BoundOtherDeviceAsync(_network.Box.Msn, "pc-1");
        var fromThatSite = await _provider.CheckHasDF16BoundOtherDeviceAsync(_network.Box.Msn, "pc-other");

        Assert.Equal("pc-other", Assert.Single(fromHere.Data!).PcDeviceId);
        Assert.Empty(fromThatSite.Data!);
    }

    [Fact]
    public async Task Unbind_RemovesTheBindingInTheCloudAndLocally()
    {
        _network.Cloud.Bind(_network.Box.Msn, "pc-1");
        // A local record is written as well, so the unbind has something to remove on both sides.
        Device.SetDFDeviceBindingInfo(_network.Box.Msn, "pc-1", true, "test");

        var response = await _provider.UnbindDF16Async(_network.Box.Msn, "pc-1");

        Assert.True(response.Success, response.Message);
        Assert.False(_network.Cloud.Bindings.ContainsKey(_network.Box.Msn));
        Assert.False((await _provider.CheckBoundDf16InfoAsync())!.HasDf16Bound);
    }

    public void Dispose() => _network.Dispose();
}
