/*
 * Keeps one TCP connection to the Aspen server for one login name, shared by the session and,
 * through AspenChart's delegates, by its chart client. Connect opens the connection and a fresh
 * MsgSplitter. SendMessageAndWaitForResponseData may then read an answer on the calling thread.
 * BeginReceiveMessage hands reading to a background thread that raises _eReceive for each whole
 * message. Both reading paths use the same _stream and _splitter, so the synchronous wait belongs
 * before BeginReceiveMessage. A failed write, a closed stream or a SocketClose message all end in
 * ConnectionDown, which closes the socket and raises _eConnectionDown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelreVel.Core.Msg;
using SelreVel.Core.ServerConnection;

namespace mellaRex
{
    internal delegate void OnReceive(string strLoginName, AspenMsg aspenMsg);
    public delegate void OnConnectionDown(string strLoginName);
    public delegate void OnLogInfoNative(string strFormat, params object[] args);
    public delegate void OnLogErrorNative(string strFormat, params object[] args);
    public delegate void OnLogDebugNative(string strFormat, params object[] args);

    /// <summary>
    /// The gateway's TCP connection to the Aspen server: sends the asap messages' bytes, reads the
    /// server's bytes on its own thread, cuts them into messages (MsgSplitter) and hands each to _eReceive.
    /// The server is named "host" or "host:port".
    /// </summary>
    public class CClientSocket
    {
        public const int DEFAULT_PORT = 4300;
        private const int CONNECT_TIMEOUT_MS = 15000;
        private const int RESPONSE_TIMEOUT_MS = 30000;

        internal event OnReceive _eReceive;
        public event OnConnectionDown _eConnectionDown;
        public event OnLogInfoNative _eLogInfoNative;
        public event OnLogErrorNative _eLogErrorNative;
        public event OnLogDebugNative _eLogDebugNative;
        public event OnSendMailConnectServerError _eOnSendMailConnectServerError;

        public bool _isRetryLogging;
        /// <summary>
        /// Replaced by a new Guid on each successful Connect, so it tells one connection from the
        /// next.
        /// </summary>
        public string _strConnectionStateID = Guid.NewGuid().ToString();

        private readonly string _strLoginName;
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private Thread _tReceive;
        /// <summary>
        /// Holds received bytes that do not yet make a whole message; bytes left over from the
        /// synchronous wait stay here for ReceiveLoop.
        /// </summary>
        private MsgSplitter _splitter;
        /// <summary>
        /// Volatile because the receive thread reads it while Close can clear it from any other
        /// thread.
        /// </summary>
        private volatile bool _connected;
        private ClientSession _session;

        public CClientSocket(string strLoginName)
        {
            _strLoginName = strLoginName;
        }

        public ClientSession Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public bool Connected
        {
            get { return _connected; }
        }

        /// <summary>the address of this end of the connection (4 bytes for IPv4)</summary>
        public byte[] LocalIPAddr
        {
            // MapToIPv4 turns an IPv4-mapped IPv6 endpoint into its 4-byte IPv4 form.
            get { return (_client == null) ? null : ((IPEndPoint)_client.Client.LocalEndPoint).Address.MapToIPv4().GetAddressBytes(); }
        }

        public string DeviceEndPoint
        {
            get { return (_client == null) ? "" : _client.Client.LocalEndPoint.ToString(); }
        }

        public string RemoteIP
        {
            get { return (_client == null) ? "" : _client.Client.RemoteEndPoint.ToString(); }
        }

        public bool Connect(string strServer, ref string strError)
        {
            string host = strServer;
            int port = DEFAULT_PORT;
            // Worked cases: "srv:4301" gives host "srv" and port 4301; "srv" has no colon and
            // gives port 4300; for "srv:abc" TryParse fails, so port goes back to 4300 and host
            // stays "srv:abc".
            int colon = strServer.LastIndexOf(':');
            if (colon > 0 && int.TryParse(strServer.Substring(colon + 1), out port))
                host = strServer.Substring(0, colon);
            else
                port = DEFAULT_PORT;
            try
            {
                _client = new TcpClient();
                // A connect that has not finished within 15 s becomes a TimeoutException. Like any
                // failure that Wait throws, it is caught below and reported through strError.
                if (!_client.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS))
                    throw new TimeoutException("no answer from " + strServer);
                // Turns off send coalescing so small asap messages go out without delay.
                _client.NoDelay = true;
                _stream = _client.GetStream();
                _splitter = new MsgSplitter(false);
                _connected = true;
                _strConnectionStateID = Guid.NewGuid().ToString();
                LogInfo("Connected to " + strServer);
                return true;
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                LogError("Connect to " + strServer + " failed: " + ex.Message);
                _connected = false;
                // Raised on every failed attempt, after the error is logged.
                if (_eOnSendMailConnectServerError != null)
                    _eOnSendMailConnectServerError(strServer);
                return false;
            }
        }

        public bool SendMessage(byte[] msg)
        {
            if (!_connected)
                return false;
            try
            {
                // Writes come from the session and from the chart client's delegate, so this lock
                // keeps two messages' bytes from interleaving on the stream.
                lock (_sendLock)
                {
                    _stream.Write(msg, 0, msg.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogError("Send failed: " + ex.Message);
                // A failed write closes the connection and raises _eConnectionDown, so later sends
                // return false at once.
                ConnectionDown();
                return false;
            }
        }

        /// <summary>sends msg and reads the next message of the server (before BeginReceiveMessage)</summary>
        public bool SendMessageAndWaitForResponseData(byte[] msg, out byte[] outBuff)
        {
            outBuff = null;
            if (!SendMessage(msg))
                return false;
            try
            {
                // The 30 s limit applies only to this wait; the finally block restores an infinite
                // timeout so ReceiveLoop can block for as long as it needs.
                _stream.ReadTimeout = RESPONSE_TIMEOUT_MS;
                byte[] buffer = new byte[MsgReader.MAX_BUFFER_SIZE];
                // Messages already buffered are checked first. Heartbeats (KeepAlive) are skipped,
                // so the loop keeps reading until a real answer arrives.
                AspenMsg resp = _splitter.nextMsg();
                while (resp == null || resp is KeepAlive)
                {
                    int n = _stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        throw new IOException("connection closed by the server");
                    _splitter.addBytes(buffer, 0, n);
                    resp = _splitter.nextMsg();
                }
                outBuff = resp.Bytes;
                // A SocketClose answer still fills outBuff but returns false.
                return !(resp is SocketClose);
            }
            catch (Exception ex)
            {
                LogError("No response: " + ex.Message);
                return false;
            }
            finally
            {
                if (_stream != null)
                    _stream.ReadTimeout = Timeout.Infinite;
            }
        }

        /// <summary>starts the thread that reads the server's messages</summary>
        public void BeginReceiveMessage()
        {
            _tReceive = new Thread(ReceiveLoop);
            _tReceive.IsBackground = true;
            _tReceive.Name = "CClientSocket " + _strLoginName;
            _tReceive.Start();
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[MsgReader.MAX_BUFFER_SIZE];
            try
            {
                while (_connected)
                {
                    AspenMsg msg;
                    // Drains every whole message already split, including leftovers from the
                    // synchronous wait, before blocking on the next read.
                    while ((msg = _splitter.nextMsg()) != null)
                    {
                        if (_eReceive != null)
                            _eReceive(_strLoginName, msg);
                        // The SocketClose is delivered to _eReceive first, then the connection is
                        // brought down.
                        if (msg is SocketClose)
                        {
                            ConnectionDown();
                            return;
                        }
                    }
                    int n = _stream.Read(buffer, 0, buffer.Length);
                    // A read of 0 bytes means the server closed the stream; breaking out leads to
                    // ConnectionDown below.
                    if (n <= 0)
                        break;
                    _splitter.addBytes(buffer, 0, n);
                }
            }
            catch (Exception ex)
            {
                // When Close was called from elsewhere, the blocked Read throws with _connected
                // already false, and that exception is not logged.
                if (_connected)
                    LogError("Receive failed: " + ex.Message);
            }
            ConnectionDown();
        }

        private void ConnectionDown()
        {
            // Captured before Close clears _connected. Only a call that finds the connection still
            // up raises _eConnectionDown, so a later call raises nothing.
            bool wasConnected = _connected;
            Close();
            if (wasConnected && _eConnectionDown != null)
                _eConnectionDown(_strLoginName);
        }

        public void Close()
        {
            _connected = false;
            try
            {
                if (_client != null)
                    _client.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The text is passed as the format string and "CClientSocket" as its only argument.
        /// </summary>
        private void LogInfo(string text)
        {
            if (_eLogInfoNative != null)
                _eLogInfoNative(text, "CClientSocket");
        }

        private void LogError(string text)
        {
            if (_eLogErrorNative != null)
                _eLogErrorNative(text, "CClientSocket");
        }
    }
}
