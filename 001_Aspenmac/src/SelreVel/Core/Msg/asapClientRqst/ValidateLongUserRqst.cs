/*
 * Builds the code-75 login request. The fixed layout has the login at 17 (128 bytes), the
 * processed password at 145 and an optional new password at 157 (12 bytes each), a version text at
 * 169 (80 bytes), a 128-byte block at 249 that the client-info properties subdivide, a port at 377
 * and raw IP bytes at 381, ending at 385. The URL constructor adds 128 reserved bytes and a URL
 * area at 513 of up to 255 bytes, so its buffer is at most 768 bytes. The login type is held in a
 * field and written into the version text.
 */
using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary> Class to process ValidateLongUser requests on the client side<p>A ValidateLongUserRqst is used
	/// authenticate a user.</p>
	/// 
	/// </summary>
	internal class ValidateLongUserRqst:BaseClientSynchRqst
	{
		private const int LOGIN_OFFSET = 17;
		private const int LOGIN_LEN = 128;
		
		private const int PASSWORD_OFFSET = 145;
		private const int PASSWORD_LEN = 12;
		
		private const int NEW_PASSWORD_OFFSET = 157;

		private const int VERSION_OFFSET = 169;
		private const int VERSION_LEN = 80;
		
		private const int SRV_ADDR_OFFSET = 249;
		private const int SRV_ADDR_LEN = 128;
		
		private const int PORT_OFFSET = 377;
		private const int PORT_LEN = 4;
		
		private const int IP_OFFSET = 381;
		private const int IP_LEN = 4;
		
		/// <summary>
		/// 381 + 4 = 385 bytes, the size used by the constructor without a URL.
		/// </summary>
		private const int VALIDATE_MSG_LEN = IP_OFFSET + IP_LEN;
		//this is for accommodating a new field in the Jacc FS file.
		private const int RESERVED_JACC_NEWFIELD_SPACE = 128;
		private const int AM_INFO_OFFSET = IP_OFFSET + IP_LEN + RESERVED_JACC_NEWFIELD_SPACE;
		private const int AM_INFO_LEN = 255;
		private const int URL_SERVER_OFFSET = IP_OFFSET + IP_LEN + RESERVED_JACC_NEWFIELD_SPACE;
		/// <summary>
		/// 385 + 128 + 255 = 768. URL_SERVER_OFFSET and AM_INFO_OFFSET are both 513, so the URL and
		/// that info share one area.
		/// </summary>
		private const int VALIDATE_AM_MSG_LEN = IP_OFFSET + IP_LEN + RESERVED_JACC_NEWFIELD_SPACE + AM_INFO_LEN;

		/// <summary>
		/// These fields sit inside the 128-byte SRV_ADDR block at 249: OSName 249–253, Device
		/// 254–263, Connection 264–268, OSVersion 269–278, BrowserName 279–288 and ApplicationName
		/// 289–298. The legacy URL copy starts at 299.
		/// </summary>
		private const int OSNAME_OFFSET = 249;
		private const int OSNAME_LEN = 5;

		private const int DEVICE_OFFSET = 254;
		private const int DEVICE_LEN = 10;

		private const int CONNECTION_OFFSET = 264;
		private const int CONNECTION_LEN = 5;


		private const int OSVERSION_OFFSET = 269;
		private const int OSVERSION_LEN = 10;

		private const int BROWSER_NAME_OFFSET = 279;
		private const int BROWSER_NAME_LEN = 10;

		private const int APPLICATION_NAME_OFFSET = 289;
		private const int APPLICATION_NAME_LEN = 10;

		private const int URL_SERVER_LEGACY_OFFSET = 299;
		
		private const byte VALIDATE_QDATA = 17;
		
		internal string Login
		{
			get
            {
				// The login is upper-cased only on read; the stored bytes keep the case given to
				// the constructor.
				return BytePacker.unpackString(this.Bytes, LOGIN_OFFSET).ToUpper();
			}
		}
		
		internal String OSName {
			get {
				return BytePacker.unpackString(this.Bytes, OSNAME_OFFSET);
			}
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, OSNAME_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal String OSVersion {
			get {
				return BytePacker.unpackString(this.Bytes, OSVERSION_OFFSET);
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, OSVERSION_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal String Device {
			get {
				return BytePacker.unpackString(this.Bytes, DEVICE_OFFSET);
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, DEVICE_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal String Connection {
			get {
				return BytePacker.unpackString(this.Bytes, CONNECTION_OFFSET);
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, CONNECTION_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal String BrowserName {
			get {
				return BytePacker.unpackString(this.Bytes, BROWSER_NAME_OFFSET);
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, BROWSER_NAME_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal String ApplicationName {
			get {
				return BytePacker.unpackString(this.Bytes, APPLICATION_NAME_OFFSET);
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(tempByteArray, 0, Bytes, APPLICATION_NAME_OFFSET, tempByteArray.Length);
			} 
		}
		
		internal string UrlServer 
		{
			get {        
				// Buffers built by the 385-byte constructor have no bytes at 513, so this returns
				// an empty string instead of reading past the end.
				if(Bytes.Length > URL_SERVER_OFFSET) {
					return BytePacker.unpackString(this.Bytes, URL_SERVER_OFFSET);
				}else {
					return String.Empty;
				}
			} 
			set {
				byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				// The same bytes go to 513 and to the legacy spot at 299, each capped at 255. A
				// 300-character URL gets a 768-byte buffer and fills bytes 513 to 767 exactly,
				// with no terminator byte.
				Array.Copy(tempByteArray, 0, Bytes, URL_SERVER_OFFSET, Math.Min(tempByteArray.Length,AM_INFO_LEN));
                Array.Copy(tempByteArray, 0, Bytes, URL_SERVER_LEGACY_OFFSET, Math.Min(tempByteArray.Length, AM_INFO_LEN));
            }
		}
		/// <summary>
		/// The field initializer runs before the first constructor's body, so that constructor
		/// always writes "OA APP=AD" as the version text.
		/// </summary>
		private string _strLoginType = "OA";
		internal string LoginType
		{
			get { return _strLoginType;	}
		    set { _strLoginType = value;}
		}



		internal ValidateLongUserRqst(byte[] msg):base(msg)
		{
		}

        internal ValidateLongUserRqst(String login, String password, String newPassword, int mySeqNum) : base (VALIDATE_MSG_LEN, 75, VALIDATE_QDATA, mySeqNum)
        {
            byte[] tempByteArray = System.Text.Encoding.ASCII.GetBytes(login.ToCharArray());
                Array.Copy(tempByteArray, 0, this.Bytes, LOGIN_OFFSET, tempByteArray.Length);
            Protect protect = new Protect();
                // calling the password encryption routine
            tempByteArray = HexUtils.convert(protect.mangle_pw(password));
                Array.Copy(tempByteArray, 0, this.Bytes, PASSWORD_OFFSET, tempByteArray.Length);
            // When newPassword is null, nothing is written at 157.
            if (newPassword != null)
                {
                tempByteArray =  HexUtils.convert(protect.mangle_pw(newPassword));
                Array.Copy(tempByteArray, 0, this.Bytes, NEW_PASSWORD_OFFSET, tempByteArray.Length);
                }
            // The version text is written in at most the 80 bytes reserved at 169.
            BytePacker.writeString(this.Bytes, _strLoginType + " APP=AD", VERSION_OFFSET, VERSION_LEN);
        }
        /// <summary> Contructor for authentication with login,passwd & UrlServer</summary>
		internal ValidateLongUserRqst(String login, String password, String newPassword, int mySeqNum, string urlServer, string loginType= "OA", byte[] ipAddr= null):base(Math.Min(VALIDATE_AM_MSG_LEN, URL_SERVER_OFFSET + urlServer.Length + 1),75, VALIDATE_QDATA, mySeqNum)
		{
			// This constructor's buffer is min(768, 513 + URL length + 1) bytes, so a 20-character
			// URL gives 534 bytes.
			byte [] tempByteArray = System.Text.Encoding.ASCII.GetBytes(login.ToCharArray());
			Array.Copy(tempByteArray, 0, Bytes, LOGIN_OFFSET, tempByteArray.Length);
			
			Protect protect = new Protect();
			// calling the password encryption routine
			tempByteArray =  HexUtils.convert(protect.mangle_pw(password));
			Array.Copy(tempByteArray, 0, Bytes, PASSWORD_OFFSET, tempByteArray.Length);
			
			if (newPassword != null)
			{
				tempByteArray = HexUtils.convert(protect.mangle_pw(newPassword));
				Array.Copy(tempByteArray, 0, Bytes, NEW_PASSWORD_OFFSET, tempByteArray.Length);
			}
            String strIPAddr = String.Empty;
            // The login type is assigned before the version text is written, so the chosen type,
            // not "OA", appears in it.
            _strLoginType = loginType;
            if (ipAddr == null)
                strIPAddr = String.Empty;
            else
                strIPAddr = " ||" + new System.Net.IPAddress(ipAddr); 

            BytePacker.writeString(this.Bytes, _strLoginType + " APP=AD" + strIPAddr, VERSION_OFFSET, VERSION_LEN);

            if (ipAddr != null && ipAddr.Length > 0)
            {
                // At most four bytes are copied, so a 16-byte IPv6 address stores only its first 4
                // bytes here, while the version text shows the full address.
                Array.Copy(ipAddr, 0, Bytes, IP_OFFSET, Math.Min(ipAddr.Length, IP_LEN));
            }
			if(urlServer != null)
				UrlServer = urlServer;

		}

		internal override bool sendIfNotValidated()
        {
		    // Always answers true to the base's sendIfNotValidated check.
		    return true;
		}
		
		override public String ToString()
		{
			return "ValidateLongUserRqst [" + base.ToString() + "]";
		}
	}
}
