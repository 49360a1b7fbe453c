/*
 * Holds a read-only snapshot of server settings for display. Each public property just returns a
 * private field and carries a localizable category, a description key and ReadOnly(true). The
 * internal constructor copies every value from a GetServerInfoResp. The public constructor keeps
 * the field defaults: a bad feed, bar width 15, the creation time and "Not Connected", with the
 * other numeric fields at zero.
 */
using System;
using System.ComponentModel;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.Core.API.Util;


namespace SelreVel.Core.API.ServerConnection
{
    /// <summary>
    /// TypeDescriptor-based tools use LocalizableTypeConverter for this type instead of the default
    /// converter.
    /// </summary>
    [TypeConverter(typeof(LocalizableTypeConverter))]
    public class ServerInfo
    {
        /// <summary>
        /// Every property uses the category key "Server Info" and a description key made of the
        /// property name plus ".Description", each passed with typeof(ServerInfo). ReadOnly(true)
        /// marks the properties as not editable in designer tools, and none of them has a setter
        /// anyway.
        /// </summary>
        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("Feed.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public AspenFeed Feed
        {
            get { return feed; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("IDayBarWidth.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int IDayBarWidth
        {
            get { return iDayBarWidth; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("TZ.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int TZ
        {
            get { return tZ; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("TZTextSize.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int TZTextSize
        {
            get { return tZTextSize; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("ServiceMap.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int ServiceMap
        {
            get { return serviceMap; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("Time.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public DateTime Time
        {
            get { return time; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("ARESType.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int ARESType
        {
            get { return aRESType; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("ServerName.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public string ServerName
        {
            get { return serverName; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("SystemID.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public uint SystemID
        {
            get { return systemID; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("ARESServerNumber.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int ARESServerNumber
        {
            get { return aRESServerNumber; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("MaxProfiles.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int MaxProfiles
        {
            get { return maxProfiles; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("MaxUserConnections.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int MaxUserConnections
        {
            get { return maxUserConnections; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("WatchListLimit.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int WatchListLimit
        {
            get { return watchListLimit; }
        }

        [LocalizableCategory("Server Info", typeof(ServerInfo))]
        [LocalizableDescription("PermanentWatchListLimit.Description", typeof(ServerInfo))]
        [ReadOnly(true)]
        public int PermanentWatchListLimit
        {
            get { return permanentWatchListLimit; }
        }

        private int tZ;

        private int tZTextSize;

        private int serviceMap;

        private int aRESType;

        private uint systemID;

        private int aRESServerNumber;

        private int maxProfiles;

        private int maxUserConnections;

        private int watchListLimit;

        private int permanentWatchListLimit;

        /// <summary>
        /// These initializers run for both constructors. The internal constructor then overwrites
        /// all fourteen fields.
        /// </summary>
        private AspenFeed feed = AspenFeed.BAD_FEED;

        private int iDayBarWidth = 15;

        /// <summary>
        /// Taken when the object is constructed, so a default instance shows its own creation time.
        /// </summary>
        private DateTime time = DateTime.Now;

        private string serverName = "Not Connected";

        /// <summary>
        /// Leaves the placeholder values above in place, and the ten remaining numeric fields stay
        /// 0.
        /// </summary>
        public ServerInfo()
        {
        }

        internal ServerInfo(GetServerInfoResp infoMsg)
        {
            // The only converted value: the raw feed from the message goes through
            // AspenFeed.getFeed, and every other field is copied as is.
            this.feed = AspenFeed.getFeed(infoMsg.Feed);
            this.iDayBarWidth = infoMsg.IDayBarWidth;
            this.tZ = infoMsg.TZ;
            this.tZTextSize = infoMsg.TZTextSize;
            this.serviceMap = infoMsg.ServiceMap;
            this.time = infoMsg.Time;
            this.aRESType = infoMsg.ARESType;
            this.serverName = infoMsg.ServerName;
            this.systemID = infoMsg.SystemID;
            this.aRESServerNumber = infoMsg.ARESServerNumber;
            this.maxProfiles = infoMsg.MaxProfiles;
            this.maxUserConnections = infoMsg.MaxUserConnections;
            this.watchListLimit = infoMsg.WatchListLimit;
            this.permanentWatchListLimit = infoMsg.PermanentWatchListLimit;
        }

        /// <summary>
        /// Returns an empty string whatever the values are.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
