// Stand-in of the BrasaRio document server for development and tests: the console program (options, start, stop on Ctrl+C).
using System;
using System.IO;
using System.Threading;

namespace BrasaRioServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			string data = "brasario-data", login = "admin", password = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--data": data = args[i + 1]; break;
					case "--admin-login": login = args[i + 1]; break;
					case "--admin-password": password = args[i + 1]; break;
					default: return Usage("Unknown option " + args[i]);
				}
			}
			if (args.Length % 2 != 0)
			{
				return Usage("Each option takes a value");
			}
			bool firstStart = !File.Exists(Path.Combine(data, "state.json"));
			if (firstStart && string.IsNullOrEmpty(password))
			{
				return Usage("The first start of a data folder needs --admin-password");
			}
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			using (var server = Server.Start(port, data, login, password))
			{
				Console.WriteLine("BrasaRio server stand-in on {0} with data in {1}{2}. Ctrl+C stops it.", server.RootUrl, Path.GetFullPath(data),
					firstStart ? ", administrator " + login : string.Empty);
				stop.WaitOne();
			}
			return 0;
		}

		private static int Usage(string problem)
		{
			Console.Error.WriteLine(problem);
			Console.Error.WriteLine("Usage: mono BrasaRioServer.exe [--port 8080] [--data brasario-data] [--admin-login admin] --admin-password SECRET");
			Console.Error.WriteLine("The administrator is made on the first start of a data folder; later starts keep the stored users.");
			return 2;
		}
	}
}
