using System;
using System.Collections.Generic;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.Util;

namespace SelreVel.Core.ServerConnection
{
    /// <summary>
    /// Cuts the bytes read from a connection into asap messages and makes each the message class its header
    /// names: keep-alive and socket close, the socket-layer messages, the client requests (on the server side),
    /// the server's responses by their response type and its notices by their notice type.
    /// </summary>
    internal class MsgSplitter
    {
        private static readonly Dictionary<int, Func<byte[], AspenMsg>> requests = new Dictionary<int, Func<byte[], AspenMsg>>
        {
            { 0, b => new GetServerVersionRqst(b) },
            { 2, b => new InvalidateRqst(b) },
            { 3, b => new GetServerInfoRqst(b) },
            { 4, b => new GetServerTimeRqst(b) },
            { 5, b => new GetServerTimeZoneTextRqst(b) },
            { 6, b => new GetHolidaysRqst(b) },
            { 7, b => new GetExchangeInfoRqst(b) },
            { 16, b => new GetSymbolRqst(b) },
            { 18, b => new GetTicksRqst(b) },
            { 19, b => new GetBarsRqst(b) },
            { 20, b => new SetNewsWatchRqst(b) },
            { 57, b => new GetDTNNewsCategoriesRqst(b) },
            { 75, b => new ValidateLongUserRqst(b) },
            { 100, b => new SerialKeepAliveRqst(b) },
            { GetPredefXTicker.GET_PREDEF_XTICKER, b => new GetPredefXTicker(b) },
            { 144, b => new GetBarsNativeRqst(b) },
        };

        private static readonly Dictionary<int, Func<byte[], AspenMsg>> responses = new Dictionary<int, Func<byte[], AspenMsg>>
        {
            { GetServerVersionResp.GET_SERVER_VERSION, b => new GetServerVersionResp(b) },
            { GetServerInfoResp.GET_SERVER_INFO, b => new GetServerInfoResp(b) },
            { GetHolidaysResp.GET_HOLIDAYS, b => new GetHolidaysResp(b) },
            { 7, b => new GetExchangeInfoResp(b) },
            { 19, b => new GetBarsResp(b) },
            { 26, b => new GetFFResp(b) },
            { 40, b => new ClientDataResp(b) },
            { 57, b => new GetDTNNewsCategoriesResp(b) },
            { 75, b => new ValidateResponse(b) },
            { 103, b => new GetXTickerResp(b) },
            { GetPredefXTicker.GET_PREDEF_XTICKER, b => new GetPredefXTickerResp(b) },
            { 144, b => new GetBarsNativeResp(b) },
            { 145, b => new BlackboxResp(b) },
        };

        private static readonly Dictionary<int, Func<byte[], AspenMsg>> notices = new Dictionary<int, Func<byte[], AspenMsg>>
        {
            { AspenMsg.Notice.CONTRACT_UPDATE_NOTICE, b => new ContractUpdateNotice(b) },
            { AspenMsg.Notice.HISTORICAL_UPDATE_NOTICE, b => new HistoricalUpdateNotice(b) },
            { AspenMsg.Notice.NEWS_NOTICE, b => new NewsNotice(b) },
            { AspenMsg.Notice.NEWS_NOTIFY_NOTICE, b => new NewsNotifyNotice(b) },
            { AspenMsg.Notice.NEWS_DELETE_NOTICE, b => new NewsDeleteNotice(b) },
            { AspenMsg.Notice.FIXED_FORMAT_NOTICE, b => new FixedFormatNotice(b) },
            { AspenMsg.Notice.ALERT_NOTICE, b => new AlertNotice(b) },
            { AspenMsg.Notice.CLOSURE_NOTICE, b => new ClosureNotice(b) },
            { AspenMsg.Notice.FUND_UPDATE_NOTICE, b => new FundNotice(b) },
            { AspenMsg.Notice.XTICKER_NOTICE, b => new SelreVel.Core.Msg.asapNotice.XTickerNotice.XTickerNotice(b) },
        };

        private readonly bool serverSide;
        private byte[] buffer = new byte[4096];
        private int count;

        /// <param name="serverSide">true on the server's side: the client's requests are expected.</param>
        internal MsgSplitter(bool serverSide)
        {
            this.serverSide = serverSide;
        }

        internal void addBytes(byte[] bytes, int offset, int len)
        {
            if (count + len > buffer.Length)
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + len));
            Array.Copy(bytes, offset, buffer, count, len);
            count += len;
        }

        /// <summary>The next whole message, or null when its bytes are not all there yet.</summary>
        internal AspenMsg nextMsg()
        {
            if (count < 2)
                return null;
            int msgLen = BaseAspenMsg.getMsgLen(buffer, 0);
            if (count < msgLen)
                return null;
            byte[] msg = new byte[msgLen];
            Array.Copy(buffer, 0, msg, 0, msgLen);
            Array.Copy(buffer, msgLen, buffer, 0, count - msgLen);
            count -= msgLen;
            return Build(msg);
        }

        /// <summary>The message class for the bytes of one message.</summary>
        internal AspenMsg Build(byte[] msg)
        {
            int type = BaseAspenMsg.getMsgType(msg);
            Func<byte[], AspenMsg> factory;
            switch (type)
            {
                case (int)AspenMsg.Msg.KeepAlive:
                    return new KeepAlive(msg);
                case (int)AspenMsg.Msg.SocketClose:
                    return new SocketClose(msg);
                case (int)AspenMsg.Msg.ClientSynch:
                    if (msg.Length > BaseClientSynchRqst.RQST_TYPE_OFFSET
                        && requests.TryGetValue(msg[BaseClientSynchRqst.RQST_TYPE_OFFSET], out factory))
                        return factory(msg);
                    return new BaseClientSynchRqst(msg);
                case (int)AspenMsg.Msg.ServerSynch:
                    if (msg.Length > BaseServerSynchResp.RESP_TYPE_OFFSET
                        && responses.TryGetValue(msg[BaseServerSynchResp.RESP_TYPE_OFFSET], out factory))
                        return factory(msg);
                    return new BaseServerSynchResp(msg);
                case (int)AspenMsg.Msg.ServerNotice:
                    if (msg.Length > BaseServerNotice.NOTICE_OFFSET
                        && notices.TryGetValue(msg[BaseServerNotice.NOTICE_OFFSET], out factory))
                        return factory(msg);
                    return new BaseServerNotice(msg);
                default:
                    return new AspenMsg(msg);
            }
        }

        internal bool ServerSide
        {
            get { return serverSide; }
        }
    }
}
