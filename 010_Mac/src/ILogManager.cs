using System;

namespace SelreVel.Logging {

	/// <summary>
	/// Implementation that interfaces with a logging plugin.
	/// </summary>
	public interface ILogManager {

		/// <summary>
		/// Gets a named ILog implementation.
		/// </summary>
		/// <param name="name">Logger name.</param>
		ILog GetLog(string name);


		/// <summary>
		/// Gets a typed ILog implementation.
		/// </summary>
		/// <param name="type"></param>
		ILog GetLog(Type type);


		/// <summary>
		/// Sets the default LogLevel for all ILog's.  This will not effect ILog that
		/// are already created unless they are restored using RestoreLogLevel.
		/// </summary>
		void SetDefaultLogLevel(LogLevel level);


		/// <summary>
		/// Sets the LogLevel of an ILog that has already been created.
		/// </summary>
		/// <param name="name">Logger name.</param>
		/// <param name="level">New LogLevel.</param>
		void SetLogLevel(string name, LogLevel level);
	}
}
