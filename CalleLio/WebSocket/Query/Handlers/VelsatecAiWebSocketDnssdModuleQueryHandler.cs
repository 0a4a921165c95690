/*
 * Answers WebSocket queries for the Dnssd module from the services the environment service
 * currently reports. Every call fetches the services again, converts them to Dnssd service items
 * and extracts the CCS agent. It then returns both together, or one of them when the second path
 * segment names it.
 */
using CalleLio.Device;
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Query.Handlers;

internal class VelsatecAiWebSocketDnssdModuleQueryHandler : VelsatecAiWebSocketQueryHandler
{
    #region 依赖注入

    private readonly IEnvironmentService _environmentService;

    public VelsatecAiWebSocketDnssdModuleQueryHandler(IEnvironmentService environmentService)
    {
        _environmentService = environmentService;
    }

    #endregion

    /// <summary>
    /// Module key used to route queries whose path starts with "Dnssd".
    /// </summary>
    public override string ModuleName => "Dnssd";

    /// <inheritdoc />
    public override async Task<VelsatecAiWebSocketQueryResultData> HandleAsync(string[] nodes, bool isSecure)
    {
        // 服务发现列表
        var availableServicesInfo = await _environmentService.GetAvailableServicesAsync();
        var serviceItems = DeviceConverter.ToDnssdServiceItems(availableServicesInfo);
        // Both values are computed before the path is inspected, so each sub-path pays for one
        // full service fetch.
        var ccsAgent = availableServicesInfo.GetCCSAgent();

        // 全部
        if (nodes.Length == 1)
        {
            return SuccessfulResultData(new { Services = serviceItems, CCSAgent = ccsAgent });
        }

        var secondaryCommand = nodes[1];
        switch (secondaryCommand)
        {
            // 服务发现列表
            case "Services":
                return SuccessfulResultData(serviceItems);

            case "CCSAgent":
                return SuccessfulResultData(ccsAgent);

            default:
                // Unknown segments get NoMatchedQueryPath.
                return CreateResultData(VelsatecAiWebSocketErrorCodes.NoMatchedQueryPath);
        }
    }
}
