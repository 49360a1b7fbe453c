using SelreVel.Logging;
using SelreVel.Logging.AspenLog;

namespace SelreVel.Logging {

	/// <summary>
	/// Entry point for the Logging system.  This class determines which
	/// logger plugin to use.
	/// </summary>
	public sealed class LogManager {

		/// <summary>
		/// Picks the logger plugin. It runs before any static member is used, so logManager is set
		/// for every method below.
		/// </summary>
		static LogManager() {
			defaultLogLevel = LogLevel.Warn;
			logManager = new AspenLogManager();
		}


		/// <summary>
		/// The class holds no instance state, and every member is static.
		/// </summary>
		public LogManager() {
		}


		/// <summary>
		/// Returns a named ILog implementation.
		/// </summary>
		/// <param name="name">Logger name.</param>
		public static ILog GetLog(string name) {
			return logManager.GetLog(name);
		}


		/// <summary>
		/// Returns a typed ILog implementation, named after the full type name.
		/// </summary>
		/// <param name="type"></param>
		public static ILog GetLog(System.Type type) {
			// Loggers are named by full type name, so GetLog(typeof(X)) and SetLogLevel on an
			// instance of X address the same logger.
			return GetLog(type.FullName);
		}


		/// <summary>
		/// Returns a named ILog implementation.  (An alias for GetLog.)
		/// </summary>
		/// <param name="name">Logger name.</param>
		public static ILog GetLogger(string name) {
			return GetLog(name);
		}


		/// <summary>
		/// Returns a typed ILog implementation, named after the full type name.
		/// (An alias for GetLog.)
		/// </summary>
		/// <param name="type"></param>
		public static ILog GetLogger(System.Type type) {
			return GetLog(type.FullName);
		}


		/// <summary>
		/// Sets the default LogLevel for all ILogs.  This will not effect ILog that
		/// are already created unless they are restored using RestoreLogLevel.
		/// </summary>
		public static LogLevel DefaultLogLevel {
			get{return defaultLogLevel;}
			set{
				// The plugin is only notified when the default actually changes.
				if (defaultLogLevel != value) {
					defaultLogLevel = value;
					logManager.SetDefaultLogLevel(value);
				}
			}
		}


		/// <summary>
		/// Sets the LogLevel of an ILog that has already been created.
		/// </summary>
		/// <param name="name">Logger name.</param>
		/// <param name="level">New LogLevel.</param>
		public static void SetLogLevel(string name, LogLevel level) {
			logManager.SetLogLevel(name, level);
		}


		/// <summary>
		/// Sets the LogLevel of an ILog that has already been created.  This overload
		/// is more convenient in that you can supply the object instance instead of the
		/// type name.  It sets the ILog based on the type name as provided by GetType().FullName.
		/// </summary>
		/// <param name="obj">Object instance.</param>
		/// <param name="level">New LogLevel.</param>
		public static void SetLogLevel(object obj, LogLevel level) {
			// Uses the runtime type of obj, so a derived instance addresses the derived type's
			// logger. A null obj throws.
			logManager.SetLogLevel(obj.GetType().FullName, level);
		}


		/// <summary>
		/// Restores the LogLevel of an ILog to its default.
		/// </summary>
		/// <param name="name">Logger name.</param>
		public static void RestoreLogLevel(string name) {
			// Restores to the default in force now, which may differ from the one when the logger
			// was created.
			SetLogLevel(name, defaultLogLevel);
		}


		/// <summary>
		/// Restores the LogLevel of an object's ILog to its default.  This overload
		/// is more convenient in that you can supply the object instance instead of the
		/// ILog name.  It sets the ILog based on the type name as provided by GetType().FullName.
		/// </summary>
		/// <param name="myClass">Object instance.</param>
		public static void RestoreLogLevel(object myClass) {
			SetLogLevel(myClass, defaultLogLevel);
		}


		private static void SetupLogging() {
		}


		/// <summary>
		/// Writes the log into logFolder, a file a day, and deletes the files older than logExpireInDay days.
		/// </summary>
		public static void SetupLogging(string logFolder, int logExpireInDay) {
			// This goes straight to IsolatedStorageLogger, not through the selected plugin.
			IsolatedStorageLogger.SetLogFolder(logFolder, logExpireInDay);
		}


		static ILogManager logManager;
		static LogLevel defaultLogLevel = LogLevel.Warn;
	}
}
