/*
 * Routes Aspen messages and raw TCP bytes between the core and callbacks registered by an outside
 * agent, choosing the route from a flag on each call. Byte input is first parsed into a single
 * AspenMsg by ReadOneAspenMsg. If a call goes to the outside but no callback is registered, or the
 * bytes fail to parse, the message is dropped; it never falls back to the core. On the core route,
 * m_useCoreMainThread picks between the queued and the direct MsgSender calls.
 */
using SelreVel.Core.API.Main;
using SelreVel.Core.Msg;
using SelreVel.Logging;
using System;

namespace SelreVel.Core.ServerConnection
{
    /// <summary>
    /// a gateway to allow external TCP transmission 
    /// </summary>
    public class ExtConGateway
    {
        private CoreMain m_coreMain;
        /// <summary>
        /// Set once in the constructor. In OnAspenMsgResponse and both OnAspenMsgRequest overloads,
        /// true selects EnqueueToProceedAspenMsg or SendMsgToServer, and false selects
        /// ProceedAspenMsgDirectly or SendMsgToServerDirectlyTCP.
        /// </summary>
        private bool m_useCoreMainThread;
        public bool UseCoreMainThread
        {
            get
            {
                return m_useCoreMainThread;
            }
        }
        /// <summary>
        /// These callback fields are public, so they can be assigned directly as well as through
        /// the Register methods. Each Register call replaces the earlier callback rather than
        /// adding to it.
        /// </summary>
        public ExtTCPSenderDelegate m_extTCPSender = null;
        public ExtTCPReaderDelegate m_extTCPReader = null;
        public ExtAspenSenderDelegate m_extAspenSender = null;
        public ExtAspenReaderDelegate m_extAspenReader = null;
        public ExtConStatusDelegate m_extConStatus = null;
        public int InitSeqNumRqst
        {
            get { return m_initSeqNumRqst; }
            set { m_initSeqNumRqst = value; }
        }
        /// <summary>
        /// Only stored here and exposed through InitSeqNumRqst; nothing in this class reads it.
        /// </summary>
        int m_initSeqNumRqst = 1;
        public ExtConGateway(CoreMain core,  bool useCoreMainThread)
        {
            m_coreMain = core;
            m_useCoreMainThread = useCoreMainThread;
        }

        //register external comm in particular aspects
        public void RegisterTCPSender(ExtTCPSenderDelegate callback)
        {
            m_extTCPSender = callback;
        }
        public void RegisterTCPReader(ExtTCPReaderDelegate callback)
        {
            m_extTCPReader = callback;
        }
        public void RegisterAspenMsgSender(ExtAspenSenderDelegate callback)
        {
            m_extAspenSender = callback;
        }
        public void RegisterAspenMsgReader(ExtAspenReaderDelegate callback)
        {
            m_extAspenReader = callback;
        }

        public void RegisteConStatus(ExtConStatusDelegate callback)
        {
            m_extConStatus = callback;
        }

        /// <summary>
        /// With no TCP sender registered, msg is silently discarded.
        /// </summary>
        public void SendMessage(byte[] msg)
        {
			if (this.m_extTCPSender != null)
			{
				this.m_extTCPSender(msg);
			}
        }
        public void ReceiveMessage(byte[] msg)
        {
			if (this.m_extTCPReader != null)
			{
				this.m_extTCPReader(msg);
			}
        }

        /// <summary>
        /// Parses only the first message found in bytes[0..byteCount). Any exception from nextMsg
        /// is swallowed and gives null, as does a null result from nextMsg.
        /// </summary>
        private AspenMsg ReadOneAspenMsg(byte[] bytes, int byteCount)
        {
            MsgSplitter splitter = new MsgSplitter(false);
			splitter.addBytes(bytes, 0, byteCount);
            AspenMsg sr = null;
            try
            {
				sr = splitter.nextMsg();
            }
            catch (Exception)
            {
                
            }
            if (sr != null)
            {
                return sr;

            }
            return null;
        }
        /// <summary>
        /// When readByExternal is true the parsed message goes only to the external reader. When it
        /// is false the message goes to the core, queued or handled directly.
        /// </summary>
        public void OnAspenMsgResponse(byte[] bmsg, int byteCount, bool readByExternal)
        {
            if (readByExternal)
            {
				if (this.m_extAspenReader != null)
				{
					AspenMsg aspenMsg = this.ReadOneAspenMsg(bmsg, byteCount);
					if (aspenMsg != null)
					{
						this.m_extAspenReader(aspenMsg);
						return;
					}
				}
			}
			else
			{
				AspenMsg sr = this.ReadOneAspenMsg(bmsg, byteCount);
				if (sr != null)
				{
					if (m_useCoreMainThread)
					{
						m_coreMain.MsgSender.EnqueueToProceedAspenMsg(sr);
					}
					else
					{
						m_coreMain.MsgSender.ProceedAspenMsgDirectly(sr);
					}
				}
			}
				
        }

        /// <summary>
        /// Same routing as the byte-array overload, but the message arrives already parsed, so
        /// there is no parse step that could drop it.
        /// </summary>
        public void OnAspenMsgRequest(AspenMsg aspenMsg, bool writeToExternal)
        {
            if (writeToExternal )
            {
                if (m_extAspenSender != null)
                {
                    m_extAspenSender(aspenMsg);
                }
            }
            else
            {
				if (m_useCoreMainThread)
				{
					this.m_coreMain.MsgSender.SendMsgToServer(aspenMsg);
				}
				else
				{
					this.m_coreMain.MsgSender.SendMsgToServerDirectlyTCP(aspenMsg);
				}
            }
        }
        /// <summary>
        /// A message that fails to parse is dropped on both branches. The external branch parses
        /// only after it has confirmed a sender is registered.
        /// </summary>
        public void OnAspenMsgRequest(byte[] bmsg, int byteCount, bool writeToExternal)
        {
            if (writeToExternal)
            {
				if (this.m_extAspenSender != null)
				{
					AspenMsg aspenMsg = this.ReadOneAspenMsg(bmsg, byteCount);
					if (aspenMsg != null)
					{
						this.m_extAspenSender(aspenMsg);
						return;
					}
				}
			}
			else
			{
				AspenMsg sr = this.ReadOneAspenMsg(bmsg, byteCount);
				if (sr != null)
				{
					if (m_useCoreMainThread)
					{
						this.m_coreMain.MsgSender.SendMsgToServer(sr);
					}
					else
					{
						this.m_coreMain.MsgSender.SendMsgToServerDirectlyTCP(sr);
					}
				}
			}
				
        }

        /// <summary>
        /// Indication by external agent that the login has been completed successfully
        /// </summary>
        public void OnLoginValidateCompleted(byte[] bresp)
        {
            // Passes the raw bytes straight to the core, with no parsing and no callback check.
            this.m_coreMain.MsgSender.ExtValidateCompleted(bresp);
        }

        /// <summary>
        /// An unregistered status callback reports false, the same result as a disconnected link.
        /// </summary>
        public bool CheckConStatus()
        {
            if (m_extConStatus != null)
            {
                return m_extConStatus();
            }
            return false;
        }
    }
}
