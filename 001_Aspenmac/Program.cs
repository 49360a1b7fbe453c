using System;
using System.Configuration;
using SelreVel.Logging;

namespace mellaRex
{
    /// <summary>
    /// The program's start: reads the settings into <see cref="Config"/>, sets up the log,
    /// logs its start and stop, and runs the gateway between them (ProgramGateway.cs).
    /// Usage: Aspenmac [server [login password [new password]]]
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            // Settings load before logging because SetupLogging reads Config.LogFolder and
            // Config.LogExpireInDay.
            LoadConfig(args);
            // Enum.Parse throws on a LogLevel name it does not know; a missing setting means Info.
            LogManager.DefaultLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LogLevel"] ?? "Info");
            LogManager.SetupLogging(Config.LogFolder, Config.LogExpireInDay);
            ILog log = LogManager.GetLog(typeof(Program));
            log.Info("Aspenmac started, server " + Config.AspenServer);
            int rc = 0;
            // The exit code stays 0 unless RunGateway changes it through rc.
            RunGateway(args, ref rc);
            log.Info("Aspenmac stopped");
            return rc;
        }

        /// <summary>the gateway's run: login, then the client's requests from stdin and the answers on stdout</summary>
        static partial void RunGateway(string[] args, ref int rc);

        private static void LoadConfig(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            Config.LogFolder = settings["LogFolder"] ?? "logs";
            // int.Parse throws if LogExpireInDay is not a whole number.
            Config.LogExpireInDay = int.Parse(settings["LogExpireInDay"] ?? "7");
            // A server given as the first argument overrides the AspenServer setting.
            Config.AspenServer = args.Length > 0 ? args[0] : settings["AspenServer"];
        }
    }
}
