// Part of the stand-in for the game's server: the console entry that serves until it is stopped.
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        // Setting GAME_SERVER_PORT: the loopback port to serve on.
        public const string PortVariable = "GAME_SERVER_PORT";
        public const int DefaultPort = 54321;

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            string value = Environment.GetEnvironmentVariable(PortVariable);
            if (!string.IsNullOrWhiteSpace(value)
                && (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port < 0 || port > 65535))
            {
                Console.Error.WriteLine(PortVariable + " must be a port number, not '" + value + "'.");
                return 2;
            }

            using var server = new Server(port);
            server.Start();
            Console.WriteLine(server.BaseUrl);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            return 0;
        }
    }
}
