// Stand-in for the Aspen data server, which is outside code that can't be had: a console program that
// listens on 127.0.0.1 (port from AspenServer.settings.json, or --port N) and answers the asap messages,
// read and written by SelreVel.Core's message classes, from the data in its data folder.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace AspenServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settingsFile = Path.Combine(AppContext.BaseDirectory, "AspenServer.settings.json");
            int port = 4300;
            int replayIntervalMs = 1000;
            string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            if (File.Exists(settingsFile))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(settingsFile)))
                {
                    port = doc.RootElement.GetProperty("Port").GetInt32();
                    replayIntervalMs = doc.RootElement.GetProperty("ReplayIntervalMs").GetInt32();
                    dataFolder = Path.Combine(Path.GetDirectoryName(settingsFile), doc.RootElement.GetProperty("DataFolder").GetString());
                }
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    dataFolder = args[i + 1];
            }

            var server = new AsapServer(ServerData.Load(dataFolder)) { ReplayIntervalMs = replayIntervalMs };
            server.Start(port);
            Console.WriteLine("Aspen server stand-in listening on 127.0.0.1:" + server.Port + " (data: " + dataFolder + "); Ctrl+C stops it.");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
