using SelreVel.Core.API.Util;
using SelreVel.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace SelreVel.Core.API.Main {

    /// <summary>
    ///A class for describing error constants from the server infrastructure.  The names of the error constants given
    ///in this class correspond to error codes provided by the servers; they are not interpretable in context.
    ///
    ///The recommended way to use this facility is to catch a <code>AGErrorException</code>, then to call
    ///this class' <code>getErrorCode().getInvariantString()</code> method.  This will return a string that
    ///can be used for debugging, and will be invariant regardless of the UI culture chosen.  Do not use the
    ///<code>getInvariantString</code> or <code>getLocalizedString</code> methods of <code>AGErrorException</code>,
    ///because these do not always contain the underlying error string.
    /// </summary>
    public sealed class AGError {
		#pragma warning disable
		/// <summary>
		/// Member names double as resource keys, because both build methods look each string up by
		/// code.ToString(). Renaming a member loses its resource entry, and the name itself is
		/// shown instead. Values below 256 are server codes, so keep their numbers unchanged.
		/// </summary>
		[Flags]
		public enum AGErrorCode {
			OK_RETURN = 0,
			RC_IRREGULAR = 1,
			RC_TRANSPORT_ERROR = 2,		/* disconnect, ssl error, etc. */
			RC_INCOMPLETE = 3,
			RC_CANCELLED = 4,
			RC_PROTOCOL_NOT_SUPPORTED = 5,		/* disconnect, login, etc. */
			RC_SESSION_REJECTED = 6,	/* unauthorized, server busy, etc. */
			RC_CONTEXT_ERROR = 7,		/* cannot save result back into context - disco */
			RC_SERVICE_NOT_SUPPORTED = 8,	/* request not supported by server */
			RC_RESTRICTED = 9,
			RC_MEMORY_SHORTAGE = 10,
			RC_BAD_REQUEST = 11,
			RC_TRANSPORT_UNAVAILABLE = 12,
			RC_CHANNEL_UNAVAILABLE = 13,
			RC_CONNECTION_UNSUCCESSFUL = 14,
			RC_CLIENT_SERVER_MISMATCH = 15,	/* API version and T_INT don't match response */
			RC_API_UNINITIALIZED	  = 16,

			/** Error codes from asap responses. */
			UNAUTHORIZED = 101,		/* invalid login */
			SERVER_AT_CAPACITY = 102,	/* insufficient capacity on server */
			PRIVILEGES_NA = 103,		/* privileges not found for this user */
			ALREADY_LOGGED_IN = 104,
			NO_HOLIDAY_LIST = 105,
			MEMORY_SHORTAGE = 106,
			NO_CONTRACT = 107,
			NO_SYMBOL = 108,
			EXCESSIVE_REQUEST = 109,
			NEWS_INDEX_ERROR = 110,
			NEWS_INDEX_EMPTY = 111,
			NO_STORY = 112,
			TZ_FILE_MISSING = 113,
			NO_FF_PAGE = 114,
			INTERNAL_DB_ERROR = 115,
			NO_OPT_XLAT_LIST = 116,
			INVALID_PASSWORD = 117,
			CONTRACT_ALREADY_EXISTS = 118,
			NO_VENDOR = 119,
			PROSPECTING_UNDERWAY = 120, 
			PARSER_WATCHLIST_FULL = 121, 
			EXCHANGES_NOT_SET = 122,
			NO_FUND = 123,

			/** The below codes are for client errors only. They should never appear as error codes
			 	from servers. */
			CREATE_NEW_CONNECTION = 256,	/* available for creating new connection to cycle through */
			CANT_READ_STREAM = 257,
			SERVER_CONNECT_FAILED = 258,   /* to all available servers */
			RECEIVING_DATA = 259,
			SETUP_RECEIVE_DATA_FAILED = 260,
			CANT_BEGIN_READ_ON_STREAM = 261,
			CLIENT_DISCONNECTED = 262,

			ERROR_DURING_RECEIVE = 263,
			GOT_CLOSURE_NOTICE = 264,
			RECEIVED_SSL_CLOSE = 265,
			RECEIVED_SOCKET_CLOSE = 266,
			SEND_MESSAGE_FAILED_ON_TRY = 267,
			CLOSED_BECAUSE_SERVER_CHANGED = 268,
			CLOSED_BY_APPLICATION = 269,
			LOGIN_OR_PASSWORD_CHANGED = 270,
			CONNECTION_CLOSED = 271,
			INVALIDATED_BY_APPLICATION = 272,
			VALIDATE_REQUEST_PENDING = 273, /** not really an error */
			ASPEN_MSG_PARSING_ERROR = 274,
			CANT_OPEN_TCP_CONNECTION = 275,

			ALERT_NOTICE = 1000,
			CLOSURE_NOTICE = 1001,
			FAILED_GET_SERVER_INFO = 1002,
			FAILED_GET_SERVER_TIME = 1003,
			FAILED_GET_SERVER_TIMEZONE = 1004,
			FAILED_GET_SERVER_VERSION = 1005,
			FAILED_GET_SERVER_EXCH_INFO = 1006,
			FAILED_GET_SERVER_HOLIDAYS = 1007,
			VALIDATED = 1008,
			SYM_NOT_FOUND = 1009,

			CONNECTION_LOST = 1010,

			NO_ERROR_CODE = 1011,

			LAST_ERROR_ENTRY = 1012,
		};
		#pragma warning restore

		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// allErrors keeps creation order and is the set that BuildLocalizedStrings walks. agErrors
		/// serves lookups by code. AddAGError fills both, so building again appends a second set to
		/// the list while the dictionary keeps only the newest object per code.
		/// </summary>
		private static List<AGError> allErrors = new List<AGError>();
		private static IDictionary<AGErrorCode, AGError> agErrors = new Dictionary<AGErrorCode, AGError>();

		private AGErrorCode errorCode;
		private string invariantString;

		/// <summary>
		/// Stays null until BuildLocalizedStrings has run, so LocalizedString can return null
		/// before then.
		/// </summary>
		private string localizedString;     // processed after the locale is chosen

		private AGError(AGErrorCode myErrorCode, string invariantString) {
			this.errorCode = myErrorCode;
			this.invariantString = invariantString;
			this.localizedString = null;
		}

		/// <summary>
		/// Every instance is registered as it is created, and the constructor is private, so no
		/// unregistered error objects exist.
		/// </summary>
		private static AGError AGErrorFactory(AGErrorCode myErrorCode, string invariantString) {
			AGError newObj = new AGError(myErrorCode, invariantString);
			AddAGError(newObj);
			return newObj;
		}

		/// <summary>
		/// Returns the error object associated with the given error code, or null if the code
		/// cannot be resolved.
		/// </summary>
		/// <param name="code">the code number for this error object.</param>
		/// <returns>an <see cref="AGError"/> instance, or null.</returns>
		public static AGError GetErrorObj(int code) {
			// The cast accepts any int. A number with no member, say 99, simply misses the
			// dictionary and yields null.
			return GetErrorObj((AGErrorCode)code);
		}

		/// <summary>
		/// Returns the error object associated with the given error code, or null if the code
		/// cannot be resolved.
		/// </summary>
		/// <param name="code">the code type for this error object.</param>
		/// <returns>an <see cref="AGError"/> instance, or null.</returns>
		public static AGError GetErrorObj(AGErrorCode code) {
			AGError ret;
			// The dictionary is empty until BuildLocalizedDescriptors has run, so every lookup
			// returns null before then.
			if (!agErrors.TryGetValue(code, out ret)) {
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Constructs the fixed language strings and populates the <code>allErrors</code> static list
		/// defined in this class.
		/// Note that this is the first step in building the error strings, but a later step is to call
		/// <code>BuildLocalizedStrings</code>. 
		/// </summary>
		private static void BuildInvariantStrings() {
			// must be called before buildLocalizedStrings
			ResourceManager offlineRm = new ResourceManager(typeof(AGError));
			try {
				foreach (AGErrorCode code in EnumHelper.GetValues(typeof(AGErrorCode))) {
					// The object is registered in both collections before its string lookup, so it
					// is present there even if the lookup throws.
					AGError current = AGErrorFactory(code, "");
					string invariantMessage = offlineRm.GetString(code.ToString(), UberMgr.Instance.UICultureInfo);

					if (invariantMessage == null) {
						log.Error("AGError: Can't Find invariantString for <" + code.ToString() + ">");
						// Fall back to the member name so InvariantString is never null after a
						// build.
						current.invariantString = code.ToString();
					} else {
						current.invariantString = invariantMessage;
					}
				}
			} finally {
				if (offlineRm != null) {
					// Done in finally so the cached resource sets are released even if a lookup
					// throws.
					offlineRm.ReleaseAllResources();
				}
			}
		}

		/// <summary>
		/// Constructs the localized strings for each of the static errors constructed in the
		/// <code>BuildInvariantStrings</code> method.
		/// </summary>
		private static void BuildLocalizedStrings() {
			ResourceManager rb = new ResourceManager(typeof(AGError));
			// Walks only what BuildInvariantStrings registered, so nothing is localized if that
			// has not run first.
			foreach (AGError current in allErrors) {
				string lstr = rb.GetString(current.errorCode.ToString(), UberMgr.Instance.UICultureInfo);
				if (lstr == null) {
					log.Error("AGError: Can't Find Localized String for <" + current.invariantString + ">");
					// Same fallback as for the invariant string, so LocalizedString is non-null
					// for every registered error.
					current.localizedString = current.errorCode.ToString();
				} else {
					current.localizedString = lstr;
				}
			}
			rb.ReleaseAllResources();
		}


		/// <summary>
		/// Builds the invariant and localized strings for all error codes, using the UI culture
		/// currently set on <see cref="UberMgr"/>.
		/// </summary>
		internal static void BuildLocalizedDescriptors() {
			// First build the invariant strings.  This must be done linearly; no multi-threading here.
			BuildInvariantStrings();
			// Must follow BuildInvariantStrings, because it reads allErrors and logs each
			// invariant string.
			BuildLocalizedStrings();
		}

		public AGErrorCode ErrorCode {
			get { return errorCode; }
		}
		public string InvariantString {
			get { return invariantString; }
		}
		public string LocalizedString {
			get { return localizedString; }
		}
		private static void AddAGError(AGError agError) {
			AGError.allErrors.Add(agError);
			agErrors[agError.ErrorCode] = agError;
		}

		public override string ToString() {
			return "[" + "AGErrorCode:" + errorCode.ToString() +
				", InvString:" + invariantString +
				", LocalizedString:" + localizedString;
		}
	}
}
