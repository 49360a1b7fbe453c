using System;

namespace SelreVel.Logging.AspenLog {
	/// <summary>
	/// Default logging implementation
	/// </summary>
	internal class LogImp : ILog {

		/// <summary>
		/// Contructed internally.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="logger"></param>
		internal LogImp(string name, ILogger logger, LogLevel logLevel) {
			this.name = name;
			// AspenLogManager hands the same logger to every log it creates, so all of its logs
			// write to one sink.
			this.logger = logger;
			this.logLevel = logLevel;
		}


		/// <summary>
		/// The LogLevel of this logger.
		/// </summary>
		internal LogLevel LogLevel {
			get{return logLevel;}
			// Set through AspenLogManager.SetLogLevel. It applies from the next call on, since
			// nothing else depends on the level.
			set{logLevel = value;}
		}


		/// <summary>
		/// (ILog) The name this ILog was registered with.
		/// </summary>
		public string Name {
			get{return name;}
		}


		/// <summary>
		/// (ILog) True if this logger will respond to Debug calls.
		/// </summary>
		public bool IsDebugEnabled {
			// The Is*Enabled checks use the same comparison as Log, so they match what actually
			// gets written. Both assume LogLevel orders Debug < Info < Warn < Error < Fatal.
			get{return (logLevel<=LogLevel.Debug);}
		}


		/// <summary>
		/// (ILog) True if this logger will respond to Info calls.
		/// </summary>
		public bool IsInfoEnabled {
			get{return (logLevel<=LogLevel.Info);}
		}


		/// <summary>
		/// (ILog) True if this logger will respond to Warn calls.
		/// </summary>
		public bool IsWarnEnabled {
			get{return (logLevel<=LogLevel.Warn);}
		}


		/// <summary>
		/// (ILog) True if this logger will respond to Error calls.
		/// </summary>
		public bool IsErrorEnabled {
			get{return (logLevel<=LogLevel.Error);}
		}


		/// <summary>
		/// (ILog) True if this logger will respond to Fatal calls.
		/// </summary>
		public bool IsFatalEnabled {
			get{return (logLevel<=LogLevel.Fatal);}
		}


		/// <summary>
		/// (ILog) Logs a Debug message.
		/// </summary>
		public void Debug(Object message) {
			// Message-only overloads pass a null exception.
			Log(LogLevel.Debug, message, null);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Debug message.
		/// </summary>
		public void Debug(Exception exception) {
			// Exception-only overloads pass a null message, so the writer prints just the
			// exception.
			Log(LogLevel.Debug, null, exception);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Debug message with an associated message.
		/// </summary>
		public void Debug(Object message, Exception exception) {
			Log(LogLevel.Debug, message, exception);
		}


		/// <summary>
		/// (ILog) Logs an Info message.
		/// </summary>
		public void Info(Object message) {
			Log(LogLevel.Info, message, null);
		}


		/// <summary>
		/// (ILog) Logs an Exception as an Info message.
		/// </summary>
		public void Info(Exception exception) {
			Log(LogLevel.Info, null, exception);
		}


		/// <summary>
		/// (ILog) Logs an Exception as an Info message with an associated message.
		/// </summary>
		public void Info(Object message, Exception exception) {
			Log(LogLevel.Info, message, exception);
		}


		/// <summary>
		/// (ILog) Logs a Warning message.
		/// </summary>
		public void Warn(Object message) {
			Log(LogLevel.Warn, message, null);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Warning message.
		/// </summary>
		public void Warn(Exception exception) {
			Log(LogLevel.Warn, null, exception);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Warning message with an associated message.
		/// </summary>
		public void Warn(Object message, Exception exception) {
			Log(LogLevel.Warn, message, exception);
		}


		/// <summary>
		/// (ILog) Logs an Error message.
		/// </summary>
		public void Error(Object message) {
			Log(LogLevel.Error, message, null);
		}


		/// <summary>
		/// (ILog) Logs an Exception as an Error message.
		/// </summary>
		public void Error(Exception exception) {
			Log(LogLevel.Error, null, exception);
		}


		/// <summary>
		/// (ILog) Logs an Exception as an Error message with an associated message.
		/// </summary>
		public void Error(Object message, Exception exception) {
			Log(LogLevel.Error, message, exception);
		}


		/// <summary>
		/// (ILog) Logs a Fatal message.
		/// </summary>
		public void Fatal(Object message) {
			Log(LogLevel.Fatal, message, null);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Fatal message.
		/// </summary>
		public void Fatal(Exception exception) {
			Log(LogLevel.Fatal, null, exception);
		}


		/// <summary>
		/// (ILog) Logs an Exception as a Fatal message with an associated message.
		/// </summary>
		public void Fatal(Object message, Exception exception) {
			Log(LogLevel.Fatal, message, exception);
		}


		/// <summary>
		/// Every Debug..Fatal call passes through here: an entry is passed on only when its level
		/// is at or above this log's level. Example: at Warn, Debug and Info are dropped, while
		/// Warn, Error and Fatal reach the logger.
		/// </summary>
		void Log(LogLevel level, object message, Exception exception) {
			if (level >= logLevel)
				logger.Log(level, message, exception);
		}


		string name;
		ILogger logger;
		/// <summary>
		/// The constructor overwrites this initializer, so the level given there always wins.
		/// </summary>
		LogLevel logLevel = LogLevel.Warn;
	}
}
