/*
 * Runs a line-based JSON gateway. It takes the login from the arguments or the app settings, keeps
 * stdout for answers only, and logs a ClientSession in through its ServerHandler. It then reads
 * one request per input line and routes it by type. Answers and the login-failure
 * ConnectionResponse are written under a lock on the same output writer. The matrix and quote hubs
 * are shared by all later requests, and the end of input stops the session and drops its chart
 * client.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using ELNODOR.ChartAdapter;
using ELNODOR.ChartAdapter.Message;
using ELNODOR.MatrixAdapter;
using ELNODOR.QuoteAdapter;
using IIQInvestService;
using SelreVel.Logging;

namespace mellaRex
{
    /// <summary>
    /// The gateway's run, the web view's part: a ClientSession and its ServerHandler log in to the Aspen
    /// server; each JSON answer of the JsonString event goes out one a line; each line read is one client
    /// request (JSON named by MsgName) handed to the ServerHandler method that serves it, or, a chart or matrix
    /// request, to the session's chart client (its answers go out as JSON too); the end of the input stops it.
    /// </summary>
    public static partial class Program
    {
        /// <summary>
        /// Arguments are positional and each one overrides its setting: with args {"gw", "user1"}
        /// the login is user1, the password comes from the Password setting and the new password
        /// stays null.
        /// </summary>
        static partial void RunGateway(string[] args, ref int rc)
        {
            var settings = ConfigurationManager.AppSettings;
            string login = args.Length > 1 ? args[1] : settings["Login"];
            string password = args.Length > 2 ? args[2] : settings["Password"];
            string newPassword = args.Length > 3 ? args[3] : null;
            // stdout carries the client's JSON answers only: the rest that the code writes on the console goes to stderr
            TextWriter answers = Console.Out;
            // Because answers was taken before the swap, it still points at the real stdout, while
            // every later Console write goes to stderr, so log text cannot corrupt the JSON stream
            // the client parses.
            Console.SetOut(Console.Error);
            rc = Run(Config.AspenServer, login, password, newPassword, Console.In, answers);
        }

        /// <summary>runs the gateway until the end of input; 0, or the login's failure (ServerHandler.Start)</summary>
        public static int Run(string server, string login, string password, string newPassword, TextReader input, TextWriter output)
        {
            // Registering the code-page provider makes non-Unicode code-page encodings available
            // on .NET Core, and it must happen before any of them is requested.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ILog log = LogManager.GetLog(typeof(Program));

            ClientSession session = new ClientSession();
            // Format N gives 32 hex digits with no hyphens. The same ID is copied to the handler,
            // stamped on requests and used to remove the chart client at the end.
            session.ClientID = Guid.NewGuid().ToString("N");
            session.LoginName = login;
            session.ServerName = server;
            session._eLogInfoNative += delegate (string text, string component) { log.Info(component + ": " + text); };
            session._eLogErrorNative += delegate (string text, string component) { log.Error(component + ": " + text); };

            PlatformInfo platform = new PlatformInfo();
            platform.DeviceName = Environment.MachineName;
            platform.DeviceType = "Console";
            platform.OSVersion = Environment.OSVersion.VersionString;
            platform.AppVersion = typeof(Program).Assembly.GetName().Version.ToString();

            ServerHandler handler = new ServerHandler(session, server, login, password, newPassword, null, platform);
            handler.ClientID = session.ClientID;
            session.Server = handler;
            // Each answer is written as one line and flushed at once, so the reader gets it
            // without buffering delay; the lock keeps it from interleaving with any other write to
            // the same writer.
            handler.JsonString += delegate (string json, BaseAspenMessage msg)
            {
                lock (output)
                {
                    output.WriteLine(json);
                    output.Flush();
                }
            };
            // The log level is chosen by exact type string, and any other string, null included,
            // is logged as Info.
            handler._eOnMessagelog += delegate (string type, string text)
            {
                if (type == "LogError") log.Error(text);
                else if (type == "LogWarn") log.Warn(text);
                else if (type == "LogDebug") log.Debug(text);
                else log.Info(text);
            };
            handler._eOnMessageBlackboxLog += delegate (string type, string text) { log.Debug(text); };
            handler._eOnSendMailConncetJaccError += delegate (string serverIP) { log.Error("Cannot connect " + serverIP); };

            // Start performs the login, and any non-zero result ends the run before a single
            // request is read.
            int rc = handler.Start();
            if (rc != 0)
            {
                log.Error("Login of " + login + " to " + server + " failed: " + rc);
                ConnectionResponse failed = new ConnectionResponse();
                failed.ErrorCode = rc;
                // -2 is reported as a failed login, and any other non-zero code, for example -1,
                // as a failed connection.
                failed.Description = rc == -2 ? "Login failed" : "Cannot connect";
                string info;
                lock (output)
                {
                    // The failure reaches the client in the same one-line JSON form as normal
                    // answers, so the client can tell why nothing follows.
                    output.WriteLine(JSONTools.ObjectToJSON(failed, out info, true));
                    output.Flush();
                }
                handler.Stop();
                return rc;
            }
            handler.CheckSocketConnection(session, false);
            // the session's news service: its story and close requests go out with this handler's ID
            handler.ThaiNewsHandler = new SelreVel.Core.API.ThaiNews.ThaiNewsHandler();

            // Both hubs start null, are created on the first matrix or quote request, and are then
            // reused for every later one.
            AMMatrixHub matrixHub = null;
            AMQuoteHub quoteHub = null;
            string line;
            // ReadLine returns null only at the end of the input, which ends the loop; blank lines
            // and lines that do not parse are skipped without stopping it.
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                string info;
                // A null result means the line was not understood; info holds the reason, which is
                // logged before the line is skipped.
                object request = JSONTools.JSONToObject(line, out info);
                if (request == null)
                {
                    log.Error("Request not understood (" + info + "): " + line);
                    continue;
                }
                // An exception from one request is logged and the loop moves on to the next line,
                // so a bad request does not end the run.
                try
                {
                    // Chart requests go straight to the chart client that
                    // AspenChart.InitAspenChartInstance stores on the session, without the
                    // session-ID stamp the other kinds get.
                    if (request is BravilioChartRequest)
                        session.AspenChartClient.ProcessBravilioChartRequest((BravilioChartRequest)request);
                    else if (request is BravilioMatrixRequest)
                    {
                        if (matrixHub == null)
                            matrixHub = session.AspenChartClient.CreateMatrixHub(null);
                        ((BravilioMatrixRequest)request).ClientSessionID = session.ClientID;
                        matrixHub.ProcessBravilioMatrixRequest((BravilioMatrixRequest)request);
                    }
                    else if (request is BravilioQuoteRequest)
                    {
                        if (quoteHub == null)
                            quoteHub = new AMQuoteHub(session.ClientID, session.AspenChartClient.Client, session.AspenChartClient);
                        ((BravilioQuoteRequest)request).ClientSessionID = session.ClientID;
                        quoteHub.ProcessBravilioQuoteRequest((BravilioQuoteRequest)request);
                    }
                    else
                    {
                        ((BaseAspenMessage)request).ClientSessionID = session.ClientID;
                        // Any other request is cast to BaseAspenMessage; a type that is not one
                        // throws InvalidCastException, which the catch logs.
                        Serve(handler, (BaseAspenMessage)request);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Request " + request.GetType().Name + " failed: " + ex);
                }
            }

            // At the end of input the session stops and its chart client is removed from
            // AMClientManager under the ID it was created with. The result is 0 even if some
            // requests failed.
            session.Stop();
            AMClientManager.Instance.RemoveChartClient(session.ClientID);
            return 0;
        }

        /// <summary>hands the client's request to the ServerHandler method that serves it</summary>
        private static void Serve(ServerHandler handler, BaseAspenMessage request)
        {
            // The first matching type wins, and a request that matches none of these types is
            // dropped with no log line and no answer from this method.
            if (request is GetServerInfoRequest) handler.ProcessGetServerInfo((GetServerInfoRequest)request);
            else if (request is GetServerTimeRequest) handler.ProcessGetServerTime((GetServerTimeRequest)request);
            else if (request is ChangePasswordRequest) handler.ChangePassword((ChangePasswordRequest)request);
            else if (request is GetBarsRequest) handler.GetBarsRequest((GetBarsRequest)request);
            else if (request is RegisterQuoteSymbol) handler.RegisterQuoteSymbol((RegisterQuoteSymbol)request, true);
            else if (request is UnRegisterSymbol) handler.UnRegisterSymbol((UnRegisterSymbol)request);
            else if (request is ClearAllRegisterQuoteSymbol) handler.ClearAllRegisterSymbol((ClearAllRegisterQuoteSymbol)request);
            else if (request is RegisterXTicker) handler.XTickerRequest((RegisterXTicker)request);
            else if (request is UnRegisterXTicker) handler.UnRegisterXTicker((UnRegisterXTicker)request);
            else if (request is StoryRequest)
            {
                StoryRequest story = (StoryRequest)request;
                handler.ClientSession.LstStoryReq.Add(story);
                handler.RequestStory(story.NewsID, story.SessionID, story.SEQ, story.HeadlineDisplayTime, story.Expression);
            }
            else if (request is CloseNewsSessionRequest) handler.CloseNewsSession((CloseNewsSessionRequest)request);
            else if (request is GetFFRequest) handler.ProcessGetFixFormatRequest((GetFFRequest)request);
            else if (request is BlackboxRequest) handler.ProcessBlackbox((BlackboxRequest)request);
            else if (request is LogoutRequest) handler.ProcessLogout((LogoutRequest)request);
            else if (request is ClientDataGetFileRequest) handler.ProcessDownloadFile((ClientDataGetFileRequest)request);
            else if (request is ClientDataWriteFileRequest) handler.ProcessUploadFile((ClientDataWriteFileRequest)request);
            else if (request is ClientDataCreateDirRequest) handler.ProcessCreateDir((ClientDataCreateDirRequest)request);
            else if (request is ClientDataDirExRequest) handler.ProcessWildCard((ClientDataDirExRequest)request);
            else if (request is ClientDataDirRequest) handler.ProcessGetDataDir((ClientDataDirRequest)request);
            else if (request is ClientDataGetFileInfoRequest) handler.ProcessGetFileInfo((ClientDataGetFileInfoRequest)request);
            else if (request is ClientDataRenameRequest) handler.ProcessRenameData((ClientDataRenameRequest)request);
            else if (request is ClientDataDeleteRequest) handler.ProcessDeleteData((ClientDataDeleteRequest)request);
        }
    }
}
