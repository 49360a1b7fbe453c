/*
 * Reads and writes the server information response: a fixed block of fields from 17 to 48,
 * followed by the server name from 49. The constructor sizes the buffer for the name and writes
 * only the service and the name. Every other field is left to be set through its property.
 */
using System;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>
	/// Server response to GetServerInfoRqst: the feed, intraday bar width, time zone, services and limits of the server.
	/// </summary>
	internal class GetServerInfoResp : BaseServerSynchResp
	{
		/// <summary>
		/// Each field sits at a fixed offset. ServiceMap (25), Time (29) and SystemID (35) are 4
		/// bytes wide, and the rest are 2 bytes.
		/// </summary>
		private const int FEED_OFFSET = 17;
		private const int IDAY_BAR_WIDTH_OFFSET = 19;
		private const int TZ_OFFSET = 21;
		private const int TZ_TEXT_SIZE_OFFSET = 23;
		private const int SERVICE_MAP_OFFSET = 25;
		private const int TIME_OFFSET = 29;
		private const int ARES_TYPE_OFFSET = 33;
		private const int SYSTEM_ID_OFFSET = 35;
		private const int ARES_SERVER_NUMBER_OFFSET = 39;
		private const int MAX_PROFILES_OFFSET = 41;
		private const int MAX_USER_CONNECTIONS_OFFSET = 43;
		private const int WATCH_LIST_LIMIT_OFFSET = 45;
		private const int PERMANENT_WATCH_LIST_LIMIT_OFFSET = 47;
		private const int SERVER_NAME_OFFSET = 49;

		internal GetServerInfoResp (byte [] msg) : base (msg)
		{
		}

		/// <summary>
		/// For the name "S1" the message is 49 + 2 + 1 = 52 bytes.
		/// </summary>
		internal GetServerInfoResp (int seqNum, string serverName) : base (SERVER_NAME_OFFSET + serverName.Length + 1, seqNum)
		{
			Service = ServiceCode.GET_SERVER_INFO;
			BytePacker.writeString (Bytes, serverName, SERVER_NAME_OFFSET, serverName.Length + 1);
		}

		internal int Feed {
			get { return BytePacker.unpack2ByteNum (Bytes, FEED_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, FEED_OFFSET, value); }
		}

		internal int IDayBarWidth {
			get { return BytePacker.unpack2ByteNum (Bytes, IDAY_BAR_WIDTH_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, IDAY_BAR_WIDTH_OFFSET, value); }
		}

		/// <summary>the server's time zone: minutes east of UTC</summary>
		internal int TZ {
			// The value is read as a signed 2-byte number, so zones west of UTC come back
			// negative, for example -300 for five hours west.
			get { return BytePacker.unpack2ByteSigned (Bytes, TZ_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, TZ_OFFSET, value); }
		}

		internal int TZTextSize {
			get { return BytePacker.unpack2ByteNum (Bytes, TZ_TEXT_SIZE_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, TZ_TEXT_SIZE_OFFSET, value); }
		}

		internal int ServiceMap {
			get { return BytePacker.unpack4ByteNum (Bytes, SERVICE_MAP_OFFSET); }
			set { BytePacker.pack4ByteNum (Bytes, SERVICE_MAP_OFFSET, value); }
		}

		internal DateTime Time {
			get { return AspenDate.minsSince1900Factory (BytePacker.unpack4ByteNum (Bytes, TIME_OFFSET)); }
			// The field holds whole minutes since 1900, so any finer part of a DateTime does not
			// survive being written and read back.
			set { BytePacker.pack4ByteNum (Bytes, TIME_OFFSET, (int) AspenDate.getMinsSince1900 (value)); }
		}

		internal int ARESType {
			get { return BytePacker.unpack2ByteNum (Bytes, ARES_TYPE_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, ARES_TYPE_OFFSET, value); }
		}

		internal uint SystemID {
			// The 4 bytes are read as unsigned, so an id with its top bit set comes back as a
			// large positive value.
			get { return (uint) BytePacker.unpack4ByteNum (Bytes, SYSTEM_ID_OFFSET); }
			set { BytePacker.pack4ByteNum (Bytes, SYSTEM_ID_OFFSET, value); }
		}

		internal int ARESServerNumber {
			get { return BytePacker.unpack2ByteNum (Bytes, ARES_SERVER_NUMBER_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, ARES_SERVER_NUMBER_OFFSET, value); }
		}

		internal int MaxProfiles {
			get { return BytePacker.unpack2ByteNum (Bytes, MAX_PROFILES_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, MAX_PROFILES_OFFSET, value); }
		}

		internal int MaxUserConnections {
			get { return BytePacker.unpack2ByteNum (Bytes, MAX_USER_CONNECTIONS_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, MAX_USER_CONNECTIONS_OFFSET, value); }
		}

		internal int WatchListLimit {
			get { return BytePacker.unpack2ByteNum (Bytes, WATCH_LIST_LIMIT_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, WATCH_LIST_LIMIT_OFFSET, value); }
		}

		internal int PermanentWatchListLimit {
			get { return BytePacker.unpack2ByteNum (Bytes, PERMANENT_WATCH_LIST_LIMIT_OFFSET); }
			set { BytePacker.pack2ByteNum (Bytes, PERMANENT_WATCH_LIST_LIMIT_OFFSET, value); }
		}

		internal string ServerName {
			// The name is read up to its end byte, which the constructor leaves one place past the
			// name.
			get { return BytePacker.unpackString (Bytes, SERVER_NAME_OFFSET); }
		}

		public override string ToString ()
		{
			// Time is formatted by DateTime's own ToString, so its text follows the current
			// culture.
			return "GetServerInfoResp [" + ServerName + ", feed " + Feed + ", time " + Time + ", " + base.ToString () + "]";
		}
	}
}
