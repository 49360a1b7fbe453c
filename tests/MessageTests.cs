using System;
using SelreVel.Core.Msg;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapNotice;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.ServerConnection;
using SelreVel.Core.Util;
using Xunit;

namespace Aspen.Tests
{
    // The asap messages written by their classes, cut by the MsgSplitter and read back.
    public class MessageTests
    {
        private static AspenMsg ReadBack(AspenMsg written)
        {
            var splitter = new MsgSplitter(false);
            splitter.addBytes(written.Bytes, 0, written.Bytes.Length);
            AspenMsg read = splitter.nextMsg();
            Assert.Equal(0, splitter.PendingBytes);
            return read;
        }

        [Fact]
        public void RequestRoundTrip()
        {
            var start = new DateTime(2024, 3, 4, 9, 30, 0);
            var rqst = new GetBarsRqst(1234, 900, start, start.AddDays(2), 5, 7, "r1") { Seqnum = 42 };

            var read = Assert.IsType<BaseClientSynchRqst>(ReadBack(rqst));
            Assert.Equal(ServiceCode.GET_BARS, read.Service);
            Assert.Equal(42, read.Seqnum);
            var bars = new GetBarsRqst(read.Bytes);
            Assert.Equal(1234, bars.Inum);
            Assert.Equal((uint)GetBarsRqst.MAX_BARS, bars.MaxCount);
            Assert.Equal(5u, bars.BarWidth);
            Assert.Equal(start, bars.StartTime);
            Assert.Equal(start.AddDays(2), bars.EndTime);
        }

        [Fact]
        public void LoginRequestCarriesUserAndMangledPassword()
        {
            var rqst = new ValidateLongUserRqst("trader", "secret", null, 2);
            var read = new ValidateLongUserRqst(ReadBack(rqst).Bytes);
            Assert.Equal("TRADER", read.Login);
            Assert.Equal(HexUtils.convert(new Protect().mangle_pw("secret")), read.Bytes.AsSpan(145, 12).ToArray());
            Assert.NotEqual(HexUtils.convert(new Protect().mangle_pw("secreT")), read.Bytes.AsSpan(145, 12).ToArray());
        }

        [Fact]
        public void ResponseRoundTripTakesItsRequestsClass()
        {
            var resp = new BlackboxResp("{\"q\":1}", 77, 1, 1);
            ((BaseServerSynchResp)resp).Service = ServiceCode.BLACKBOX;

            var read = Assert.IsType<BaseServerSynchResp>(ReadBack(resp));
            Assert.Equal(77, read.Seqnum);
            Assert.True(read.wasSuccessful());
            var typed = Assert.IsType<BlackboxResp>(ServerSynchRespFactory.create(read, read.Service));
            Assert.Equal("{\"q\":1}", typed.Service);
            Assert.True(typed.IsLast);
            Assert.Equal(1, typed.Type_Service);
        }

        [Fact]
        public void FailedResponseKeepsItsReturnCode()
        {
            var resp = new ValidateResponse(3, 0, "") { ServiceRetCode = 117 };
            var read = (ValidateResponse)ServerSynchRespFactory.create((BaseServerSynchResp)ReadBack(resp), ServiceCode.VALIDATE);
            Assert.False(read.wasSuccessful());
            Assert.Equal(117, read.ServiceRetCode);
        }

        [Fact]
        public void NoticeRoundTrip()
        {
            string text = "logged in elsewhere";
            var notice = new BaseServerNotice(ClosureNotice.TEXT_OFFSET + text.Length + 1) { NoticeType = Notice.CLOSURE_NOTICE };
            BytePacker.writeString(notice.Bytes, text, ClosureNotice.TEXT_OFFSET, text.Length + 1);
            notice.Bytes[8] = 1;

            var read = Assert.IsType<ClosureNotice>(ReadBack(notice));
            Assert.Equal(text, read.Text);
            Assert.True(read.AllowReconnect);
        }

        [Fact]
        public void SslOpenRoundTrip()
        {
            var read = Assert.IsType<BaseSSL>(ReadBack(new ClientOpenSSL(0x1234567)));
            Assert.Equal(BaseSSL.CLIENT_SSL_TYPE, read.SSLType);
            Assert.Equal(1, read.SubType);
            Assert.Equal(0x1234567, new ClientOpenSSL(read.Bytes).ID);
        }

        [Fact]
        public void LengthsOf65534And65535AreKeepAliveAndClose()
        {
            var splitter = new MsgSplitter(false);
            splitter.addBytes(new byte[] { 0xFF, 0xFE, 0xFF, 0xFF }, 0, 4);
            Assert.IsType<KeepAlive>(splitter.nextMsg());
            Assert.IsType<SocketClose>(splitter.nextMsg());
            Assert.Null(splitter.nextMsg());
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new KeepAlive().Bytes);
        }

        [Fact]
        public void TruncatedMessageWaitsForItsRest()
        {
            byte[] bytes = new GetServerTimeRqst(9).Bytes;
            var splitter = new MsgSplitter(false);
            splitter.addBytes(bytes, 0, 10);
            Assert.Null(splitter.nextMsg());
            splitter.addBytes(bytes, 10, bytes.Length - 10);
            Assert.Equal(ServiceCode.GET_SERVER_TIME, Assert.IsType<BaseClientSynchRqst>(splitter.nextMsg()).Service);
        }

        [Fact]
        public void MessageShorterThanItsHeaderIsRefused()
        {
            var splitter = new MsgSplitter(false);
            splitter.addBytes(new byte[] { 0, 4, 0, (byte)Msg.ServerSynch, 0, 0 }, 0, 6);
            Assert.Throws<MsgException>(() => splitter.nextMsg());
        }
    }
}
