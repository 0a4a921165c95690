/*
 * Holds the endpoints, account, business code and time prompt settings that a strategy runs with.
 * The constructor copies these from the discovered endpoints and the build configuration.
 */
using System.Collections.Generic;
using CalleLio.Account;
using CalleLio.Configuration;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Strategy.Models;

internal class AiStrategyConfig
{
    public AiStrategyConfig(AiStrategyServiceEndPoints discoveryItems, AiStrategyBuildConfiguration configuration,
        TimePromptConfiguration timePromptConfiguration)
    {
        Webcams = discoveryItems.Webcams;
        AccountInfo = configuration.AccountInfo;
        GarvifenServer = discoveryItems.GarvifenServer;
        MediaProxyServer = discoveryItems.MediaProxyServer;
        TimePromptConfiguration = timePromptConfiguration;
        BizCode = configuration.BizCode;
    }

    public ServiceEndPoint GarvifenServer { get; }

    public ServiceEndPoint MediaProxyServer { get; }

    public IList<ServiceEndPoint> Webcams { get; }

    public TimePromptConfiguration TimePromptConfiguration { get; set; }

    public AccountInfo AccountInfo { get; set; }

    public string BizCode { get; set; }

    /// <summary>
    /// Requires an exact, case-sensitive match; the result is sent with both the start and the stop
    /// recording requests.
    /// </summary>
    public bool IsTestClass => BizCode == "test_class";
}
