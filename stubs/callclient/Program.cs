// Starts the call-client stand-in (Server.cs) on 127.0.0.1: the port is the first argument, else
// CALLCLIENT_STUB_PORT, else 47800. Control lines typed on standard input place and end calls.
using System;
using System.Threading;

namespace CallClientStub {
	static class Program {
		static void Main(string[] args) {
			string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CALLCLIENT_STUB_PORT");
			Server server = new Server();
			server.Start(string.IsNullOrEmpty(setting) ? 47800 : int.Parse(setting));
			Console.WriteLine("call-client stand-in listening on 127.0.0.1:{0}", server.Port);
			Console.WriteLine(server.Execute("help"));
			string line;
			while((line = Console.ReadLine()) != null) {
				if(line.Trim().Length > 0) Console.WriteLine(server.Execute(line));
			}
			// Without standard input (started in the background) it keeps serving until killed.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
