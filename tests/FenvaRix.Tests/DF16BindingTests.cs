using CalleLio;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Platforms;
using FenvaRix.Avalonia.DF16BindingTools;
using FenvaRix.Avalonia.Toolkit;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;

namespace FenvaRix.Tests;

/// <summary>
/// DF16 binding (issue 12) through the toolkit's <see cref="DF16BindingProvider"/> as the program builds it, against
/// the device-report cloud stand-in that the settings point at; the edge box stand-in is the DF16 the cloud knows.
/// </summary>
public sealed class DF16BindingTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("df16binding").FullName;
    private readonly EdgeBoxStandIn _box = new();
    private readonly GarvifenCloudStandIn _cloud = new();
    private readonly ServiceProvider _services;
    private readonly DF16BindingProvider _provider;

    public DF16BindingTests()
    {
        _box.Start();
        _cloud.AddEdgeBox(_box);
        _services = new ServiceCollection()
            .AddCalleLio(new CalleLioContext
            {
                AppCode = "FenvaRixTest",
                ProduceName = "FenvaRixTest",
                ProduceDisplayName = "FenvaRixTest",
                PathContext = new VelsatecAiPathContext
                {
                    ConfigFilePath = Path.Combine(_root, "Configs.coin"),
                    LogFilePath = _root,
                    TempPath = _root
                },
                ReporterContext = new VelsatecAiReporterContext { EsSourceType = "linux" },
                CommunicationContext = new VelsatecAiCommunicationContext { UdiToken = "token" }
            })
            .AddVelsatecAiPlatformDependentService()
            .BuildServiceProvider();
        var debug = _services.GetRequiredService<IConfigurationService>().Debug;
        debug.UseTestEnvironment = true;
        debug.IsUseCustomGarvifenDeviceTestHost = true;
        debug.CustomGarvifenDeviceTestHost = _cloud.Start().AbsoluteUri;
        _provider = ActivatorUtilities.CreateInstance<ToolkitProvider>(_services).BindingProvider;
    }

    private IDeviceService Device => _services.GetRequiredService<IDeviceService>();

    [Fact]
    public async Task Bind_CloudFoundDF16_IsBoundInTheCloudAndLocally()
    {
        var endPoint = (await _provider.GetCloudServiceEndPointListAsync(_box.Msn)).Data;

        var response = await _provider.BindDF16Async(endPoint!, "pc-1", true);

        Assert.True(response.Success, response.Message);
        Assert.Equal("pc-1", _cloud.Bindings[_box.Msn]);
        var local = Device.GetDFDeviceBindingInfo();
        Assert.Equal((_box.Msn, "pc-1", true), (local.Df16Msn, local.AssociatedIotDeviceId, local.IsCloudDf16));
    }

    [Fact]
    public async Task Bind_RefusedByTheCloud_LeavesNoLocalBinding()
    {
        var endPoint = (await _provider.GetCloudServiceEndPointListAsync(_box.Msn)).Data;

        var response = await _provider.BindDF16Async(endPoint!, null!, true);

        Assert.False(response.Success);
        Assert.False(Device.GetDFDeviceBindingInfo().HasDf16Bound);
    }

    [Fact]
    public async Task CheckBoundOtherDevice_ListsOnlyTheOtherSites()
    {
        _cloud.Bind(_box.Msn, "pc-other");

        var fromHere = await _provider.CheckHasDF16BoundOtherDeviceAsync(_box.Msn, "pc-1");
        var fromThatSite = await _provider.CheckHasDF16BoundOtherDeviceAsync(_box.Msn, "pc-other");

        Assert.Equal("pc-other", Assert.Single(fromHere.Data!).PcDeviceId);
        Assert.Empty(fromThatSite.Data!);
    }

    [Fact]
    public async Task Unbind_RemovesTheBindingInTheCloudAndLocally()
    {
        _cloud.Bind(_box.Msn, "pc-1");
        Device.SetDFDeviceBindingInfo(_box.Msn, "pc-1", true, "test");

        var response = await _provider.UnbindDF16Async(_box.Msn, "pc-1");

        Assert.True(response.Success, response.Message);
        Assert.False(_cloud.Bindings.ContainsKey(_box.Msn));
        Assert.False(Device.GetDFDeviceBindingInfo().HasDf16Bound);
    }

    public void Dispose()
    {
        _services.Dispose();
        _cloud.Dispose();
        _box.Dispose();
        Directory.Delete(_root, true);
    }
}
