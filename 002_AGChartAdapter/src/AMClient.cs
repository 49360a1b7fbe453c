using System;

using SelreVel.Core.API.Main;
using SelreVel.Core.API.ServerConnection;
using SelreVel.Core.ServerConnection;

namespace ELNODOR.ChartAdapter
{
    /// <summary>
    /// The chart side of a session: its own SelreVel.Core (CoreMain) and the gateway (ExtConGateway)
    /// through which the core's messages go over the session's connection to the Aspen server.
    /// </summary>
    public class AMClient : IDisposable
    {
        private CoreMain _coreMain;
        private ExtConGateway _servMgr;

        public AMClient(int initSeqNum)
        {
            _coreMain = new CoreMain(false);
            _coreMain.Init();
            _coreMain.InitComplete = true;

            // the gateway is built on the core after its Init; InitSeqNumRqst makes the core's
            // request numbers start at initSeqNum.
            _servMgr = new ExtConGateway(_coreMain, true);
            _servMgr.InitSeqNumRqst = initSeqNum;
        }

        public CoreMain CoreMain
        {
            get { return _coreMain; }
        }

        public ExtConGateway ServMgr
        {
            get { return _servMgr; }
        }

        public bool IsFlexV6
        {
            get
            {
                ServerVersionInfo versionInfo = _coreMain.ConInfo.ConnectedServerVersion;
                // before a connection the version is null and this is false; an MtabVersion of 6
                // or more is true.
                return versionInfo != null && versionInfo.MtabVersion >= 6;
            }
        }

        /// <summary>the core's messages go over the session's connection: sender writes them, status tells if it is up</summary>
        public void AttachConnection(ExtTCPSenderDelegate sender, ExtConStatusDelegate status)
        {
            _servMgr.RegisterTCPSender(sender);
            _servMgr.RegisteConStatus(status);
            // the gateway becomes the core's connection only after its sender and status are
            // registered, so the core never writes through it without them.
            _coreMain.SetConnectionPlugin(_servMgr);
        }

        /// <summary>the session logged in: validateResp is the bytes of the server's ValidateResponse</summary>
        public void ConnectionValidated(byte[] validateResp)
        {
            _coreMain.MsgSender.ExtValidateCompleted(validateResp);
        }

        /// <summary>a message of the server for the core (an answer to its request, or a notice)</summary>
        public void ReceiveMessage(byte[] msg, int byteCount)
        {
            _servMgr.OnAspenMsgResponse(msg, byteCount, false);
        }

        /// <summary>without a session's connection: the core opens its own</summary>
        public void OpenConnection(string serverAddress, string login, string password, string newPassword)
        {
            _coreMain.OpenConnection(serverAddress, login, password, newPassword, false);
        }

        public void ConnectionDown()
        {
            // the loss reaches the core as a cached command, by its name.
            _coreMain.CommandToCache("OnConnectionLost");
        }

        public void Dispose()
        {
            if (_coreMain != null)
            {
                _coreMain.Dispose();
            }
        }
    }
}
