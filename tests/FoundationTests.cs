/*
 * Tests for logging, JSON message round trips and theme switching, each driving the library's
 * static managers directly and checking files, returned objects or event counts. The logging tests
 * share process-wide log state, so they sit in one collection that never runs in parallel and each
 * gives itself a fresh folder under the temp path. The last logging test runs Program.Main end to
 * end and reads the log file it leaves behind.
 */
using System;
using System.IO;
using SelreVel.Logging;
using SelreVel.Windows.Media;
using TSNS;
using Xunit;

namespace Aspen.Tests
{
    // The log's folder is process-wide: the tests that set it run one after another.
    [CollectionDefinition("log", DisableParallelization = true)]
    public class LogCollection { }

    /// <summary>
    /// Each test here calls LogManager's static setup or level methods, so a test's folder and
    /// levels stay in force until the next test changes them.
    /// </summary>
    [Collection("log")]
    public class LoggingTests
    {
        [Fact]
        public void LogLineReachesTodaysFileAndOldFilesExpire()
        {
            string folder = Path.Combine(Path.GetTempPath(), "aspen-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // One file dated far in the past and one dated yesterday, both named in the same
            // pattern as today's file, so the setup call has something to expire and something to
            // keep.
            string old = Path.Combine(folder, "SelreVel_20000101.log");
            string recent = Path.Combine(folder, "SelreVel_" + DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + ".log");
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");

            // Called after both files exist: the asserts expect this call, with 3 as its second
            // argument, to delete the far older file and leave yesterday's in place.
            LogManager.SetupLogging(folder, 3);
            LogManager.GetLog("LoggingTests").Error("a line that must reach its file");

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            string today = Path.Combine(folder, "SelreVel_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("Error - a line that must reach its file", File.ReadAllText(today));
        }

        [Fact]
        public void LinesBelowTheLogLevelAreNotWritten()
        {
            string folder = Path.Combine(Path.GetTempPath(), "aspen-log-" + Guid.NewGuid().ToString("N"));
            // The folder is never created here, so Directory.GetFiles below only works if
            // SetupLogging creates it.
            LogManager.SetupLogging(folder, 0);
            ILog log = LogManager.GetLog("LevelTests");
            // The level is set after the logger was handed out, so the asserts check that a level
            // set by name reaches a logger that already exists.
            LogManager.SetLogLevel("LevelTests", LogLevel.Error);
            log.Warn("not written");
            Assert.False(log.IsWarnEnabled);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void ProgramStartsAndLeavesItsLog()
        {
            // the gateway tests running beside this one may have made Program's log before Main set the level
            LogManager.SetLogLevel(typeof(mellaRex.Program).FullName, LogLevel.Info);
            // nothing listens on port 1: the gateway's login cannot connect (ServerHandler.Start's -3)
            Assert.Equal(-3, mellaRex.Program.Main(new[] { "127.0.0.1:1" }));
            // Main writes to the folder Config.LogFolder names, not to the folders the other tests
            // set up; both the start and the stop lines must be there, so Main logs its stop even
            // when it returns -3.
            string today = Path.Combine(mellaRex.Config.LogFolder, "SelreVel_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            string text = File.ReadAllText(today);
            Assert.Contains("Aspenmac started, server 127.0.0.1:1", text);
            Assert.Contains("Aspenmac stopped", text);
        }
    }

    /// <summary>
    /// Each message goes through JSONTools and back; the error string is passed by ref to both
    /// calls and must still be null after a successful pair.
    /// </summary>
    public class NotificationMessageTests
    {
        [Fact]
        public void PushMessageIsWrittenAndReadBack()
        {
            var msg = new BroadcastMessage { MessageID = "m1", Content = "Market opens", ServiceID = ITSNS_CONSTANTS.SERVICE_ID };
            msg.ListOfLoginName.Add("trader");
            string error = null;

            string json = JSONTools.ObjectToJSON(msg, ref error);
            var back = JSONTools.JSONToObject(json, ref error) as BroadcastMessage;

            Assert.Null(error);
            Assert.NotNull(back);
            Assert.Equal("Market opens", back.Content);
            Assert.Equal(new[] { "trader" }, back.ListOfLoginName);
            // CustomData's Type entry is never set in this test, so the BroadcastMessage type
            // itself must supply it.
            Assert.Equal("BROADCAST", back.CustomData["Type"]);
        }

        [Fact]
        public void AnErrorCodeOfTheLogsIsWrittenAndReadBack()
        {
            string error = null;
            string json = JSONTools.ObjectToJSON(new BroadcastMessageLogs { ErrorCode = -1 }, ref error);
            Assert.Equal(-1, ((BroadcastMessageLogs)JSONTools.JSONToObject(json, ref error)).ErrorCode);
        }

        [Fact]
        public void ForeignTypeInTheJsonIsRefused()
        {
            string error = null;
            // The $type names a framework type outside the message types; the call must return
            // null and leave a message in error rather than build the object.
            string json = "{\"$type\":\"System.IO.FileInfo, System.IO.FileSystem\",\"fileName\":\"x\"}";
            Assert.Null(JSONTools.JSONToObject(json, ref error));
            Assert.Contains("is not allowed", error);
        }
    }

    public class FrameworkTests
    {
        [Fact]
        public void ThemeManagerSwitchesRegisteredThemesAndTellsItsListeners()
        {
            var dark = new Theme();
            int changes = 0;
            EventHandler onChange = (s, e) => changes++;
            ThemeManager.CurrentThemeChanged += onChange;
            ThemeManager.RegisterTheme("dark-test", dark);
            // The second registration under the same name does not replace the first: GetTheme
            // below must still return the first Theme.
            ThemeManager.RegisterTheme("dark-test", new Theme());

            ThemeManager.SetTheme("dark-test");
            // An unknown name changes nothing: the current theme stays the registered one and the
            // event is not raised, so changes ends at 1.
            ThemeManager.SetTheme("unknown-test");
            ThemeManager.CurrentThemeChanged -= onChange;

            Assert.Same(dark, ThemeManager.GetTheme("dark-test"));
            Assert.Same(dark, ThemeManager.CurrentTheme);
            Assert.Null(ThemeManager.GetTheme("unknown-test"));
            Assert.Equal(1, changes);
        }
    }
}
