/*
 * Holds a read-only snapshot of the server's version details for display, with the same property
 * pattern as ServerInfo: each property returns a private field and carries a localizable category,
 * a description key and ReadOnly(true). The internal constructor copies the values from a
 * GetServerVersionResp. The public one leaves numbers and chars at their defaults and BuildID
 * null. Use4DigitVWAP derives a yes or no answer from BuildID and BuildNumber.
 */
using System;
using System.ComponentModel;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.ServerConnection
{
    [TypeConverter(typeof(LocalizableTypeConverter))]
    public class ServerVersionInfo
    {
        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("BuildNumber.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public int BuildNumber
        {
            get { return buildNumber; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("BuildID.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public string BuildID
        {
            get { return buildID; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("MtabVersion.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public int MtabVersion
        {
            get { return mtabVersion; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("Platform.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public char Platform
        {
            get { return platform; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("Version.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public int Version
        {
            get { return version; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("MaintRevision.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public char MaintRevision
        {
            get { return maintRevision; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("ReleaseType.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public int ReleaseType
        {
            get { return releaseType; }
        }

        [LocalizableCategory("Server Version Info", typeof(ServerVersionInfo))]
        [LocalizableDescription("ReleaseCycle.Description", typeof(ServerVersionInfo))]
        [ReadOnly(true)]
        public int ReleaseCycle
        {
            get { return releaseCycle; }
        }

        private int buildNumber;

        private string buildID;

        private int mtabVersion;

        private char platform;

        private int version;

        private char maintRevision;

        private int releaseType;

        private int releaseCycle;

        /// <summary>
        /// With this constructor BuildID is null, so Use4DigitVWAP returns true.
        /// </summary>
        public ServerVersionInfo()
        {
        }

        internal ServerVersionInfo(GetServerVersionResp versionMsg)
        {
            this.buildNumber = versionMsg.BuildNumber;
            this.buildID = versionMsg.BuildID;
            this.mtabVersion = versionMsg.MtabVersion;
            this.platform = versionMsg.Platform;
            this.version = versionMsg.Version;
            this.maintRevision = versionMsg.MaintRevision;
            this.releaseType = versionMsg.ReleaseType;
            this.releaseCycle = versionMsg.ReleaseCycle;
        }

        /// <summary>
        /// Returns an empty string whatever the values are.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// True when BuildID is null, parses to a number above 5, or parses to 5 with BuildNumber
        /// above 60. Because &amp;&amp; binds tighter than ||, the last test is read as a unit.
        /// Examples: "6" gives true, "5" with build 61 gives true, "5" with build 60 gives false,
        /// and "abc" parses to 0 and gives false.
        /// </summary>
        public bool Use4DigitVWAP()
        {
            int buildIDVal = 0;
            // TryParse leaves buildIDVal at 0 when the text is null or not an integer, and its
            // bool result is ignored. The null case is caught by the explicit check on the next
            // line.
            int.TryParse(buildID, out buildIDVal);
            return (buildID == null || buildIDVal > 5 || buildIDVal == 5 && buildNumber > 60);
        }

    }
}
