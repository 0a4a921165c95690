using System.Text.Json;
using CalleLio.Environment;
using CalleLio.Garvifen;
using CalleLio.IotAgent;
using CalleLio.WebSocket.Call;
using CalleLio.WebSocket.Models;
using Microsoft.Extensions.DependencyInjection;

namespace FenvaRix.Tests;

/// <summary>
/// The edge box's CCS agent (issue 6), reached as the program reaches it: the DF16 bound through the cloud, its
/// services handed out by the Garvifen cloud stand-in (the custom test host of the settings), the edge box stand-in
/// behind them; each test starts once the agent is found.
/// </summary>
public sealed class EdgeAgentTests : IAsyncLifetime
{
    private readonly ClassroomNetwork _edge = new();

    public Task InitializeAsync() => _edge.DiscoverAsync(services => services.GetCCSAgent() is not null, "the edge box's agent");

    public Task DisposeAsync()
    {
        _edge.Dispose();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task OtaUpdate_ProgressIsPolledToItsEnd()
    {
        var ota = _edge.Services.GetRequiredService<IIotOtaAgentService>();
        var finished = new TaskCompletionSource<List<double>>(TaskCreationOptions.RunContinuationsAsynchronously);
        var progress = new List<double>();
        ota.UpdateOtaProgress += (_, e) =>
        {
            var status = (JsonElement)((CCSResponse<object>)e.Data).Data!;
            lock (progress)
            {
                progress.Add(status.GetProperty("downloadProgress").GetDouble());
                if (status.GetProperty("code").GetInt32() == 0) finished.TrySetResult([.. progress]);
            }
        };

        var started = await ota.StartUpdateAsync("iot-client_df16");

        Assert.True(started.Success, started.Message);
        Assert.Equal([50.0, 100.0], await finished.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal("1.1.0", _edge.Box.GetVersion("iot-client_df16"));
    }

    [Fact]
    public async Task Activation_IsRefusedAndTheServiceStaysInactive()
    {
        var calls = new VelsatecAiWebSocketCallProvider(_edge.Services);
        calls.Initialize();

        var activated = await CallActivationAsync(calls, "ActivateService", """{"serviceId":"classroom-ai","activationCode":"ABC-123"}""");
        var status = await CallActivationAsync(calls, "GetServiceActivationStatus", """{"serviceId":"classroom-ai"}""");

        Assert.Equal(VelsatecAiWebSocketErrorCodes.CallCCSFailedRequestException.Key, activated.GetProperty("errorCode").GetInt32());
        Assert.False(activated.GetProperty("data").GetProperty("IsActive").GetBoolean());
        Assert.Equal(VelsatecAiWebSocketErrorCodes.Success.Key, status.GetProperty("errorCode").GetInt32());
        Assert.False(status.GetProperty("data").GetProperty("IsActive").GetBoolean());
    }

    /// <summary>
    /// A <c>Call/Activation</c> request as a wss client sends it, answered by the program's call provider.
    /// </summary>
    private static async Task<JsonElement> CallActivationAsync(VelsatecAiWebSocketCallProvider calls, string action, string actionParams)
    {
        var request = $$$"""{"jsonrpc":"2.0","id":1,"method":"Call/Activation","params":{"action":"{{{action}}}","actionParams":{{{actionParams}}}}}""";
        var requestData = JsonSerializer.Deserialize<VelsatecAiWebSocketCallRequestData<object>>(request)!;
        var response = await calls.CallAsync(new VelsatecAiWebSocketCallParam(requestData, request, isSecure: true));
        return JsonSerializer.SerializeToElement<object>(response.Result!);
    }
}
