// Stand-in for SQL Server (see TdsServer.cs): SqlServer <port> <user> <password> <SQLite file>
using SqlServer;

using var server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3]);
Console.WriteLine($"Listening on 127.0.0.1:{server.Port}; Ctrl+C stops.");
Thread.Sleep(Timeout.Infinite);
