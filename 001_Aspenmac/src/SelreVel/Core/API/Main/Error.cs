using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.Main {

	public sealed class AGError {
		[FlagsAttribute]
			public enum AGErrorCode {
			OK_RETURN,
			RC_IRREGULAR,					//	1xx: request, 2xx: connection, 3xx: generic;
			RC_TRANSPORT_ERROR,
			RC_INCOMPLETE,
			RC_CANCELLED,
			RC_PROTOCOL_NOT_SUPPORTED,
			RC_SESSION_REJECTED,
			RC_CONTEXT_ERROR,
			RC_SERVICE_NOT_SUPPORTED,
			RC_RESTRICTED,
			RC_MEMORY_SHORTAGE,
			RC_BAD_REQUEST,
			RC_TRANSPORT_UNAVAILABLE,
			RC_CHANNEL_UNAVAILABLE,
			RC_CONNECTION_UNSUCCESSFUL,
			RC_CLIENT_SERVER_MISMATCH,
			RC_API_UNINITIALIZED,
			/// <summary>
			/// Set explicitly so each following member equals the Req error number in its trailing
			/// comment; EXCHANGES_NOT_SET lands on 122.
			/// </summary>
			UNAUTHORIZED	=	101,			// Req error 101: Client not permitted to subscribe to requested contract.;
			SERVER_AT_CAPACITY,				//	// Req error 102: Server is at maximum capacity. Try back later.;
			PRIVILEGES_NA,					//	// Req error 103: Request privileges not applicable for session type.;
			ALREADY_LOGGED_IN,				//	// Req error 104: Already logged in.;
			NO_HOLIDAY_LIST,				//	// Req error 105: No holiday list supplied for requested symbol.;
			MEMORY_SHORTAGE,				//	// Req error 106: Depletion of available memory in server.;
			NO_CONTRACT,					//	// Req error 107: No contract defined for requested symbol.;
			NO_SYMBOL,						//	// Req error 108: No symbol found matching request.;
			EXCESSIVE_REQUEST,				//	// Req error 109: Excessive quantity of requests in one request object. Depends on userclass optimized value size.;
			NEWS_INDEX_ERROR,				//	// Req error 110: News search filename not reconized by requested provider.;
			NEWS_INDEX_EMPTY,				//	// Req error 111: News search for requested date range returned no news. FF only.;
			NO_STORY,						//	// Req error 112: Headline no longer available. Story has been purged from server cache. FF only.;
			TZ_FILE_MISSING,				//	// Req error 113: Time zone file missing from local database.;
			NO_FF_PAGE,						//	// Req error 114: No page with the given number.;
			INTERNAL_DB_ERROR,				//	// Req error 115: Internal database error.;
			NO_OPT_XLAT_LIST,				//	// Req error 116: No option exchange translation list given and translation list type is specific exchange.;
			INVALID_PASSWORD,				//	// Req error 117: Password not accepted for login.;
			CONTRACT_ALREADY_EXISTS,		//	// Req error 118: Attempted creation of a contract that already exists on server.;
			NO_VENDOR,						//	// Req error 119: No vendor has been registered for requested symbol or market.;
			PROSPECTING_UNDERWAY,			//	// Req error 120: Prospecting is in progress. News headline indices are not available at this time.;
			PARSER_WATCHLIST_FULL,			//	// Req error 121: Parser watch list is full. No more contract subscriptions allowed.;
			EXCHANGES_NOT_SET,				//	// Req error 122: Exchanges not set for this user.;
			NO_FUND						= 123,
			/// <summary>
			/// 0x100 is 256, so CANT_OPEN_TCP_CONNECTION ends this run at 275.
			/// </summary>
			CREATE_NEW_CONNECTION 		= 0x100,// Creating a new connection object to communicate with server.;
			CANT_READ_STREAM,				//	// Failed to read response from server.;
			SERVER_CONNECT_FAILED,			//	// Connection to server failed. See connection object for detailed error.;
			RECEIVING_DATA,					//	// Message encounted while receiving the last message object.;
			SETUP_RECEIVE_DATA_FAILED,		//	// Sending request failed when setting up for receive. See request or connection for detailed error.;
			CANT_BEGIN_READ_ON_STREAM,		//	// Unable to initiate receive from server.;
			CLIENT_DISCONNECTED,			//	// Disconnect on client.;
			ERROR_DURING_RECEIVE,			//	// The disconnect notice arrived, because the following error occured during receive from server.;
			GOT_CLOSURE_NOTICE,				//	// The disconnect notice arrived from the server.;
			RECEIVED_SSL_CLOSE,				//	// The disconnect notice was created because the secure connection to the host was terminated.;
			RECEIVED_SOCKET_CLOSE,			//	// The disconnect notice was created because the socket connection to the host was terminated.;
			SEND_MESSAGE_FAILED_ON_TRY,		//	// Sending the request message to receiving host failed.;
			CLOSED_BECAUSE_SERVER_CHANGED,	//	// The connection was closed because the exchange server was changed after a parser sail re-sync.;
			CLOSED_BY_APPLICATION,			//	// Client closed the connection.;
			LOGIN_OR_PASSWORD_CHANGED,		//	// The login and/or password has been changed in the middle of the query. Start over with the new credentials.;
			CONNECTION_CLOSED,				//	// The connection broke down.;
			INVALIDATED_BY_APPLICATION,		//	// The application manually invalidated the request through a call to Request.invalidate().;
			VALIDATE_REQUEST_PENDING,		//	// The connection was closed because Validate could not be sent by the background thread and was added to the available data of the connection object. Call Connection.Process() or Update() to process all available data in the connection.;
			ASPEN_MSG_PARSING_ERROR,		//	// Caught an Aspen message exception in AspenMessage::from_wire. This could mean that there's a version mismatch between the client an the server.;
			CANT_OPEN_TCP_CONNECTION		//	// Connecting to the TCP host failed within a specified timeout.;
			,ALERT_NOTICE				=	1000,
			CLOSURE_NOTICE,				//	// Disconnect notice arrived from server. Connection may or may not be invalidated.;
			FAILED_GET_SERVER_INFO,			//	// Communication failed with server initialization service that returns server and protocol version and capabilities.;
			FAILED_GET_SERVER_TIME,			//	// Communication failed with server initialziation service that returns GMT offset, DST day and savings minutes, DST rules, DST rule dates, effective dates.;
			FAILED_GET_SERVER_TIMEZONE,		//	// Communication failed with time zone service.;
			FAILED_GET_SERVER_VERSION,		//	// Communication failed with server initialization service that returns server time.;
			FAILED_GET_SERVER_EXCH_INFO,	//	// Communication failed while querying exchange and provider information.;
			FAILED_GET_SERVER_HOLIDAYS,		//	// Communication failed while querying holiday list information.;
			VALIDATED,						//	// Got Validate message from connection.;
			SYM_NOT_FOUND,					//	// A Status_Res message indicating Req error 108: No symbol found matching request has been sent.;
			CONNECTION_LOST,				//	// The connection was closed before the host was started up.;
			NO_ERROR_CODE,					//	// This function did not set an error number. An exception may have information about the exact reason for the error.;
			/// <summary>
			/// LAST_ERROR_ENTRY is 1012 and stays last only while new notices are inserted before
			/// it.
			/// </summary>
			LAST_ERROR_ENTRY				//	// Used in iteration over the errors made by users of the API.
		}

		private AGErrorCode errorCode;
		private string invariantString;
		private string localizedString;

		/// <summary>
		/// Private, so every instance comes from AGErrorFactory and is registered in both
		/// collections.
		/// </summary>
		private AGError(AGErrorCode myErrorCode, string invariantString) {
			errorCode = myErrorCode;
			this.invariantString = invariantString;
			localizedString = null;
		}

		/// <summary>
		/// allErrors keeps every instance in creation order. agErrors keeps one instance per code,
		/// the last one registered.
		/// </summary>
		static List<AGError> allErrors = new List<AGError>();
		static IDictionary<AGErrorCode, AGError> agErrors = new Dictionary<AGErrorCode, AGError>();

		private static AGError AGErrorFactory(AGErrorCode myErrorCode, string invariantString) {
			AGError e = new AGError(myErrorCode, invariantString);
			AddAGError(e);
			return e;
		}

		/// <summary>
		/// The cast does not check the value. An integer with no member finds nothing and returns
		/// null.
		/// </summary>
		public static AGError GetErrorObj(int code) {
			return GetErrorObj((AGErrorCode) code);
		}

		/// <summary>
		/// Returns null for any code that has not been registered through AGErrorFactory.
		/// </summary>
		public static AGError GetErrorObj (AGErrorCode code) {
			if (agErrors.ContainsKey (code)) {
				return agErrors [code];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Builds and registers one AGError per enum value. The lookup key is the member name and
		/// the culture is always en-US; when no entry exists, the member name itself is used.
		/// Running this twice appends a second full set to allErrors, while agErrors keeps only the
		/// newer objects.
		/// </summary>
		private static void BuildInvariantStrings() {
			ResourceManager resourceMgr = new ResourceManager(typeof(AGError));
			try {
				foreach (AGErrorCode errCode in EnumHelper.GetValues(typeof(AGErrorCode))) {
					// The object is registered with an empty string first and filled in below. It
					// is already reachable through GetErrorObj at that point.
					AGError e = AGErrorFactory(errCode, "");
					// If no resource set can be found at all, GetString throws instead of
					// returning null. The finally below still releases the manager.
					string localStr = resourceMgr.GetString(errCode.ToString(), new CultureInfo("en-US"));
					if (null == localStr) {
						e.invariantString = errCode.ToString();
					} else {
						e.invariantString = localStr;
					}
				}
			} finally {
				resourceMgr.ReleaseAllResources ();
			}
		}

		private static void BuildLocalizedStrings() {
		}


		internal static void BuildLocalizedDescriptors() {
		}

		public AGErrorCode ErrorCode {
			get {
				return errorCode;
			}
		}

		public string InvariantString {
			get {
				return invariantString;
			}
		}

		public string LocalizedString {
			get {
				return localizedString;
			}
		}

		private static void AddAGError(AGError agError) {
			allErrors.Add(agError);
			agErrors[agError.ErrorCode] = agError;
		}

		/// <summary>
		/// A null localizedString appears as nothing after its label, since string concatenation
		/// treats null as empty.
		/// </summary>
		public override string ToString() {
			return "[AGErrorCode:" + errorCode.ToString() +
				", InvString:" + invariantString +
				", LocalizedString:" + localizedString;
		}
	}

}
