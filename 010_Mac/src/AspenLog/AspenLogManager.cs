/*
 * Hands out one cached LogImp per name, and all of them write through a single shared
 * IsolatedStorageLogger. A new LogImp takes the manager's default level at the moment it is first
 * created, so changing the default later leaves cached logs untouched.
 */
using System.Collections.Generic;

namespace SelreVel.Logging.AspenLog {

	/// <summary>
	/// AspenLogger plugin.
	/// </summary>
	internal class AspenLogManager : ILogManager {
		
		/// <summary>
		/// Default log level, can be changed with SetDefaultLogLevel.
		/// </summary>
		LogLevel			logLevel = LogLevel.Warn;
		Dictionary<string, LogImp>	logCache = new Dictionary<string, LogImp>();
		IsolatedStorageLogger		logger = new IsolatedStorageLogger();


		/// <summary>
		/// Constructed internally.
		/// </summary>
		internal AspenLogManager() {
		}


		public ILog GetLog(string name) {
			return FindLog(name);
		}


		public ILog GetLog(System.Type type) {
			return FindLog(type.FullName);
		}


		public void SetDefaultLogLevel(LogLevel level) {
			this.logLevel = level;
		}


		/// <summary>
		/// Goes through FindLog, so a name never requested before gets a new cached log that then
		/// holds this level.
		/// </summary>
		public void SetLogLevel(string name, LogLevel level) {
			LogImp log = FindLog(name);
			if (log != null)
				log.LogLevel = level;
		}


		private LogImp FindLog(string name) {
			LogImp l;
			// Entries are keyed by exact name, so GetLog(Type) shares an entry with GetLog on the
			// same FullName string.
			if (!logCache.TryGetValue(name, out l)) {
				l = new LogImp(name, logger, logLevel);
				logCache.Add(name, l);
			}
			return l;
		}
	}
}
