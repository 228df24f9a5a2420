// The start of the game-server stand-in (the game's server is not part of this project): serves on 127.0.0.1 until killed.
// Prints each request. Port: args[0], else the environment variable GAME_SERVER_PORT, else 8080. Master data: args[1], else the
// data.json beside it.
using System;
using System.Threading;

static class Program
{
	static void Main(string[] args) {
		int port = 8080;
		string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		if (!string.IsNullOrEmpty(text)) {
			port = int.Parse(text);
		}
		GameServer server = new GameServer(args.Length > 1 ? args[1] : null);
		server.Log = true;
		Console.WriteLine("GameServer: " + server.Start(port));
		Thread.Sleep(Timeout.Infinite);
	}
}
