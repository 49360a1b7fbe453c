using System;
using System.Configuration;
using SelreVel.Logging;

namespace mellaRex
{
    /// <summary>
    /// The program's start: reads the settings into <see cref="Config"/>, sets up the log,
    /// and logs its start and stop (../shared/PLAN.md, "How it starts here").
    /// Usage: Aspenmac [server [login password [new password]]]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            LoadConfig(args);
            LogManager.DefaultLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LogLevel"] ?? "Info");
            LogManager.SetupLogging(Config.LogFolder, Config.LogExpireInDay);
            ILog log = LogManager.GetLog(typeof(Program));
            log.Info("Aspenmac started, server " + Config.AspenServer);
            log.Info("Aspenmac stopped");
            return 0;
        }

        private static void LoadConfig(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            Config.LogFolder = settings["LogFolder"] ?? "logs";
            Config.LogExpireInDay = int.Parse(settings["LogExpireInDay"] ?? "7");
            Config.AspenServer = args.Length > 0 ? args[0] : settings["AspenServer"];
        }
    }
}
