// The phone: a console stand-in for an Android device. It starts the app, reads one command a line
// from standard input and prints the screen after each. Options: --data DIR (default .device/).
// ELVEVIK_WEB routes the app's web requests to the replacement server.
using System;

namespace Device
{
	static class Program
	{
		static int Main(string[] args)
		{
			var dataDir = ".device";
			for (var i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--data")
					dataDir = args[i + 1];

			WebRoutes.Register(Environment.GetEnvironmentVariable("ELVEVIK_WEB"));
			var phone = new Phone(dataDir);
			Console.Write(phone.Screen());
			string line;
			while (!phone.Ended && (line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				try
				{
					Console.Write(phone.Do(line));
				}
				catch (PhoneException ex)
				{
					Console.WriteLine("! " + ex.Message);
				}
				if (line.Trim() == "quit")
					break;
			}
			return phone.Crash == null ? 0 : 1;
		}
	}
}
