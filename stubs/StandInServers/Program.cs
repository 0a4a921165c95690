// Stand-in servers for the program's network peers (README): started beside the program or by the tests.
// Each stand-in starts when its flag is given: --udi (UdiDaemonStandIn, see its options there).
using var udi = StandInServers.UdiDaemonStandIn.StartFromCommandLine(args);
Console.WriteLine("StandInServers: serving until stopped (Ctrl+C)");
await Task.Delay(Timeout.Infinite);
