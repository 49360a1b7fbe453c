using System;

namespace mellaRex
{
	/// <summary>
	/// Process-wide settings; each field stays null or 0 until something assigns it.
	/// </summary>
	public class Config
	{
		// Log config
		public static string LogFolder;
		/// <summary>
		/// Count of days.
		/// </summary>
		public static int LogExpireInDay;
		
		// General Config
		public static string ServiceName;
		
		// Server config
		public static string BindIP;
		public static Int32 BindPort;
		public static string URIName;
		
		// Aspen server info
		public static string AspenServer;

		// Symbol Info Service
		public static string SymbolInfoService;
		public static string SymbolInfoServiceLookupSymbol;
		public static string SymbolInfoServiceLookupField;
		public static string SymbolInfoServiceLookupSymbolMapping;
		
		// AAA system servers
		public static string AAA_AuthorizationService;
		public static string AAA_AuthenticationService;
		public static string AAA_AdminService;
		public static string AAA_USSService;
		
		// Session config
		public static int SessionTimeOutInSecond;
		
		// Aspen SSL Authen
		public static string TASSLAuthenticateAsClientName;
		/// <summary>
		/// Count of seconds.
		/// </summary>
		public static int TASessionTimeOutInSecond;
		
		// Internal Mobile Macro Navigator
		public static string MarketScreen15MinURL;
		
		// Conten Template config
		public static string DataFolder;
		
		// Mail server
		public static string MailServer;
		public static string MailSubject;
		public static string MailFrom;
		public static string MailTo;
		/// <summary>
		/// Count of minutes.
		/// </summary>
		public static int TimeoutQuoteInMinute;
		
		// WebAdmin
		public static string AdminPhysicalPath;
		public static string AdminVirtualPath;
		public static int AdminPort;
		
		// WSA config
		public static string WSAName;
		
		// BLS webservice URL
		public static string BLSWebServiceURL;
		/// <summary>
		/// Text, not a number.
		/// </summary>
		public static string VAPSIPPort;

		// RTD webservice number thread docking
		public static int RTDWebServiceNumThreads;
	}
}
