// Stand-in servers for the program's network peers (README): started beside the program or by the tests.
// Each stand-in starts when its flag is given: --udi (UdiDaemonStandIn, see its options there), --edge-box
// (EdgeBoxStandIn and the GarvifenCloudStandIn that hands out its services), --open-service (OpenServiceStandIn),
// --mdns with --edge-box (EdgeBoxMdnsStandIn; only inside ../shared/in-private-net).
using var udi = StandInServers.UdiDaemonStandIn.StartFromCommandLine(args);
using var edgeBox = StandInServers.EdgeBoxStandIn.StartFromCommandLine(args);
using var cloud = StandInServers.GarvifenCloudStandIn.StartFromCommandLine(args, edgeBox);
using var openService = StandInServers.OpenServiceStandIn.StartFromCommandLine(args);
using var mdns = StandInServers.EdgeBoxMdnsStandIn.StartFromCommandLine(args, edgeBox);
Console.WriteLine("StandInServers: serving until stopped (Ctrl+C)");
await Task.Delay(Timeout.Infinite);
