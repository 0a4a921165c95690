// Stand-in for the mDNS (DNS-SD) announcements of the devices on a classroom network: an edge box's analysis
// server, CCS agent and media proxy, and the cameras on its network. Multicast: run it only inside a private
// network namespace (../shared/in-private-net), never on a real network.
using Makaretu.Dns;

namespace StandInServers;

/// <summary>
/// One announced service: instance <paramref name="Name"/> of <paramref name="Type"/> (e.g. "_edgeBox-df16._tcp."),
/// on <paramref name="Port"/>, with the TXT <paramref name="Properties"/>.
/// </summary>
public sealed record MdnsService(string Name, string Type, int Port, IReadOnlyDictionary<string, string> Properties);

/// <summary>
/// Answers mDNS queries for its services (PTR, with the SRV, TXT and A records as additional records) on every
/// multicast interface, with this machine's addresses, until disposed.
/// </summary>
public sealed class EdgeBoxMdnsStandIn(IEnumerable<MdnsService> services) : IDisposable
{
    private MulticastService? _mdns;
    private ServiceDiscovery? _serviceDiscovery;

    public IReadOnlyList<MdnsService> Services { get; } = services.ToList();

    /// <summary>
    /// The services of <paramref name="edgeBox"/> (analysis server, agent, media proxy) and its cameras.
    /// </summary>
    public static IEnumerable<MdnsService> ServicesOf(EdgeBoxStandIn edgeBox) =>
        edgeBox.GetServiceList().Select(s => new MdnsService(s!["name"]!.GetValue<string>(), s["type"]!.GetValue<string>(),
                int.Parse(s["port"]!.GetValue<string>()),
                s["properties"]!.AsArray().ToDictionary(p => p!["key"]!.GetValue<string>(), p => p!["value"]!.GetValue<string>())))
            .Concat(edgeBox.Cameras.Select(c => new MdnsService(c.Name, "_camera._tcp.", new Uri(c.Rtsp).Port,
                new Dictionary<string, string> { ["sn"] = c.Sn, ["rtsp"] = c.Rtsp, ["rtsp-alg"] = c.RtspAlg ?? "" })));

    public void Start()
    {
        _mdns = new MulticastService();
        _serviceDiscovery = new ServiceDiscovery(_mdns);
        foreach (var service in Services)
        {
            var profile = new ServiceProfile(service.Name, service.Type.TrimEnd('.'), (ushort)service.Port);
            foreach (var (key, value) in service.Properties)
                profile.AddProperty(key, value);
            _serviceDiscovery.Advertise(profile);
        }

        _mdns.Start();
    }

    /// <summary>
    /// With <c>--mdns</c> on the command line, announces the services of <paramref name="edgeBox"/> (so give
    /// <c>--edge-box</c> too); otherwise returns null.
    /// </summary>
    public static EdgeBoxMdnsStandIn? StartFromCommandLine(string[] args, EdgeBoxStandIn? edgeBox)
    {
        if (!args.Contains("--mdns") || edgeBox is null)
            return null;
        var announcer = new EdgeBoxMdnsStandIn(ServicesOf(edgeBox));
        announcer.Start();
        Console.WriteLine("mDNS stand-in announcing " + string.Join(", ", announcer.Services.Select(s => s.Name + "." + s.Type)));
        return announcer;
    }

    public void Dispose()
    {
        _serviceDiscovery?.Dispose();
        _mdns?.Stop();
        _mdns?.Dispose();
    }
}
