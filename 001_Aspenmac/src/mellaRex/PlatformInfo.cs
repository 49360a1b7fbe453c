namespace mellaRex
{
    /// <summary>
    /// The client's device as it tells the gateway at login: told to the web admin on its asking,
    /// Server_Url (if any) sent with the long-user login, DeviceTokenID its notification subscription's token.
    /// </summary>
    public class PlatformInfo
    {
        public string Server_Url;
        public string DeviceName;
        public string DeviceType;
        public string AppVersion;
        public string AppBuildVersion;
        public string Connection;
        public string OSVersion;
        public string Free_Storage;
        public string Total_Storage;
        public string DeviceTokenID;

        public override string ToString()
        {
            return string.Format("{0} {1} {2} ({3}) {4} {5}", DeviceName, DeviceType, AppVersion, AppBuildVersion, OSVersion, Connection);
        }
    }
}
