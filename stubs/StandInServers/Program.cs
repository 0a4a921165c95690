// Stand-in servers for the program's network peers (README): started beside the program or by the tests.
Console.WriteLine("StandInServers: nothing to serve yet");
