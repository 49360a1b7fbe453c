using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
    /// <summary>
    /// The answer to GetServerInfoRqst: the feed (17), the intraday bar width (18-19), the server's time zone
    /// (20-21) and the length of its time-zone text (22-23), the service map (24-27), the server time (28-31,
    /// minutes since 1900), the ARES type (32-33) and number (34-35), the system id (36-39), the limits
    /// (profiles 40-41, connections 42-43, watch lists 44-45 and 46-47) and the server name (48-79).
    /// </summary>
    internal class GetServerInfoResp : BaseServerSynchResp
    {
        internal const byte GET_SERVER_INFO = 3;

        private const int FEED_OFFSET = 17;
        private const int IDAY_BAR_WIDTH_OFFSET = 18;
        private const int TZ_OFFSET = 20;
        private const int TZ_TEXT_SIZE_OFFSET = 22;
        private const int SERVICE_MAP_OFFSET = 24;
        private const int TIME_OFFSET = 28;
        private const int ARES_TYPE_OFFSET = 32;
        private const int ARES_SERVER_NUMBER_OFFSET = 34;
        private const int SYSTEM_ID_OFFSET = 36;
        private const int MAX_PROFILES_OFFSET = 40;
        private const int MAX_USER_CONNECTIONS_OFFSET = 42;
        private const int WATCH_LIST_LIMIT_OFFSET = 44;
        private const int PERMANENT_WATCH_LIST_LIMIT_OFFSET = 46;
        private const int SERVER_NAME_OFFSET = 48;
        private const int SERVER_NAME_LEN = 32;
        internal const int GET_SERVER_INFO_RESP_LEN = SERVER_NAME_OFFSET + SERVER_NAME_LEN;

        internal GetServerInfoResp(byte[] msg) : base(msg)
        {
        }

        internal GetServerInfoResp(int seqNum, int feed, int iDayBarWidth, int tz, int tzTextSize, DateTime time, string serverName)
            : base(GET_SERVER_INFO_RESP_LEN, seqNum)
        {
            RespType = GET_SERVER_INFO;
            Bytes[FEED_OFFSET] = (byte)feed;
            BytePacker.pack2ByteNum(Bytes, IDAY_BAR_WIDTH_OFFSET, iDayBarWidth);
            BytePacker.pack2ByteNum(Bytes, TZ_OFFSET, tz);
            BytePacker.pack2ByteNum(Bytes, TZ_TEXT_SIZE_OFFSET, tzTextSize);
            BytePacker.pack4ByteNum(Bytes, TIME_OFFSET, AspenDate.getMinsSince1900(time));
            BytePacker.writeString(Bytes, serverName, SERVER_NAME_OFFSET, SERVER_NAME_LEN);
        }

        internal int Feed { get { return Bytes[FEED_OFFSET]; } }
        internal int IDayBarWidth { get { return BytePacker.unpack2ByteNum(Bytes, IDAY_BAR_WIDTH_OFFSET); } }
        internal int TZ { get { return BytePacker.unpack2ByteNum(Bytes, TZ_OFFSET); } }
        internal int TZTextSize { get { return BytePacker.unpack2ByteNum(Bytes, TZ_TEXT_SIZE_OFFSET); } }
        internal int ServiceMap { get { return BytePacker.unpack4ByteNum(Bytes, SERVICE_MAP_OFFSET); } }
        internal DateTime Time { get { return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(Bytes, TIME_OFFSET)); } }
        internal int ARESType { get { return BytePacker.unpack2ByteNum(Bytes, ARES_TYPE_OFFSET); } }
        internal int ARESServerNumber { get { return BytePacker.unpack2ByteNum(Bytes, ARES_SERVER_NUMBER_OFFSET); } }
        internal uint SystemID { get { return (uint)BytePacker.unpack4ByteNum(Bytes, SYSTEM_ID_OFFSET); } }
        internal int MaxProfiles { get { return BytePacker.unpack2ByteNum(Bytes, MAX_PROFILES_OFFSET); } }
        internal int MaxUserConnections { get { return BytePacker.unpack2ByteNum(Bytes, MAX_USER_CONNECTIONS_OFFSET); } }
        internal int WatchListLimit { get { return BytePacker.unpack2ByteNum(Bytes, WATCH_LIST_LIMIT_OFFSET); } }
        internal int PermanentWatchListLimit { get { return BytePacker.unpack2ByteNum(Bytes, PERMANENT_WATCH_LIST_LIMIT_OFFSET); } }
        internal string ServerName { get { return BytePacker.unpackString(Bytes, SERVER_NAME_OFFSET); } }

        public override string ToString()
        {
            return "GetServerInfoResp [Server: " + ServerName + ", IDayBarWidth: " + IDayBarWidth + ", TZ: " + TZ + ", " + base.ToString() + "]";
        }
    }

    /// <summary>
    /// The answer to GetServerVersionRqst: build number (17-20), build id (21-36), master-table version (37-38),
    /// platform (39), version (40-41), maintenance revision (42), release type (43) and cycle (44).
    /// </summary>
    internal class GetServerVersionResp : BaseServerSynchResp
    {
        internal const byte GET_SERVER_VERSION = 0;

        private const int BUILD_NUMBER_OFFSET = 17;
        private const int BUILD_ID_OFFSET = 21;
        private const int BUILD_ID_LEN = 16;
        private const int MTAB_VERSION_OFFSET = 37;
        private const int PLATFORM_OFFSET = 39;
        private const int VERSION_OFFSET = 40;
        private const int MAINT_REVISION_OFFSET = 42;
        private const int RELEASE_TYPE_OFFSET = 43;
        private const int RELEASE_CYCLE_OFFSET = 44;
        internal const int GET_SERVER_VERSION_RESP_LEN = 45;

        internal GetServerVersionResp(byte[] msg) : base(msg)
        {
        }

        internal GetServerVersionResp(int seqNum, int buildNumber, string buildID, int mtabVersion, int version)
            : base(GET_SERVER_VERSION_RESP_LEN, seqNum)
        {
            RespType = GET_SERVER_VERSION;
            BytePacker.pack4ByteNum(Bytes, BUILD_NUMBER_OFFSET, buildNumber);
            BytePacker.writeString(Bytes, buildID, BUILD_ID_OFFSET, BUILD_ID_LEN);
            BytePacker.pack2ByteNum(Bytes, MTAB_VERSION_OFFSET, mtabVersion);
            Bytes[PLATFORM_OFFSET] = (byte)'L';
            BytePacker.pack2ByteNum(Bytes, VERSION_OFFSET, version);
            Bytes[MAINT_REVISION_OFFSET] = (byte)'A';
        }

        internal int BuildNumber { get { return BytePacker.unpack4ByteNum(Bytes, BUILD_NUMBER_OFFSET); } }
        internal string BuildID { get { return BytePacker.unpackString(Bytes, BUILD_ID_OFFSET); } }
        internal int MtabVersion { get { return BytePacker.unpack2ByteNum(Bytes, MTAB_VERSION_OFFSET); } }
        internal char Platform { get { return (char)Bytes[PLATFORM_OFFSET]; } }
        internal int Version { get { return BytePacker.unpack2ByteNum(Bytes, VERSION_OFFSET); } }
        internal char MaintRevision { get { return (char)Bytes[MAINT_REVISION_OFFSET]; } }
        internal int ReleaseType { get { return Bytes[RELEASE_TYPE_OFFSET]; } }
        internal int ReleaseCycle { get { return Bytes[RELEASE_CYCLE_OFFSET]; } }

        public override string ToString()
        {
            return "GetServerVersionResp [Build: " + BuildNumber + " " + BuildID + ", Version: " + Version + ", " + base.ToString() + "]";
        }
    }
}
