namespace SelreVel.Logging {
	/// <summary>
	/// LogLevel enum determines which data will be logged.
	/// </summary>
	public enum LogLevel {

		/// <summary>
		/// Log Debug, Info, Warn, Error and Fatal messages.
		/// </summary>
		All,


		/// <summary>
		/// Log Debug, Info, Warn, Error and Fatal messages.
		/// </summary>
		Debug,


		/// <summary>
		/// Log Info, Warn, Error, and Fatal messages.
		/// </summary>
		Info,


		/// <summary>
		/// Log Warn, Error, and Fatal messages.
		/// </summary>
		Warn,


		/// <summary>
		/// Log Error, and Fatal messages.
		/// </summary>
		Error,


		/// <summary>
		/// Log Fatal messages only.
		/// </summary>
		Fatal,
		

		/// <summary>
		/// Don't log any messages.
		/// </summary>
		None,

		/// <summary>
		/// The names the core's settings and consoles use for the levels above.
		/// </summary>
		DUMP = All, DEBUG = Debug, INFO = Info, WARN = Warn, ERROR = Error,
		/// <summary>
		/// These aliases share the values above, so DUMP equals All and DefaultLevel equals Warn,
		/// matching LogManager's starting default.
		/// </summary>
		DefaultLevel = Warn, AuditLevel = Info,
	}
}
