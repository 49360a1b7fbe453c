using System;

namespace SelreVel.Logging {

	/// <summary>
	/// Inteface for logging.
	/// </summary>
	public interface ILog {

		/// <summary>
		/// The name this ILog was registered with.
		/// </summary>
		string Name { get; }


		/// <summary>
		/// True if this logger will respond to Debug calls.
		/// </summary>
		bool IsDebugEnabled {get;}


		/// <summary>
		/// True if this logger will respond to Info calls.
		/// </summary>
		bool IsInfoEnabled {get;}


		/// <summary>
		/// True if this logger will respond to Warn calls.
		/// </summary>
		bool IsWarnEnabled {get;}


		/// <summary>
		/// True if this logger will respond to Error calls.
		/// </summary>
		bool IsErrorEnabled {get;}


		/// <summary>
		/// True if this logger will respond to Fatal calls.
		/// </summary>
		bool IsFatalEnabled {get;}


		/// <summary>
		/// Logs a Debug message.
		/// </summary>
		void Debug(Object message);


		/// <summary>
		/// Logs an Exception as a Debug message.
		/// </summary>
		void Debug(Exception exception);


		/// <summary>
		/// Logs an Exception as a Debug message with an associated message.
		/// </summary>
		void Debug(Object message, Exception exception);


		/// <summary>
		/// Logs an Info message.
		/// </summary>
		void Info(Object message);


		/// <summary>
		/// Logs an Exception as an Info message.
		/// </summary>
		void Info(Exception exception);


		/// <summary>
		/// Logs an Exception as an Info message with an associated message.
		/// </summary>
		void Info(Object message, Exception exception);


		/// <summary>
		/// Logs a Warning message.
		/// </summary>
		void Warn(Object message);


		/// <summary>
		/// Logs an Exception as a Warning message.
		/// </summary>
		void Warn(Exception exception);


		/// <summary>
		/// Logs an Exception as a Warning message with an associated message.
		/// </summary>
		void Warn(Object message, Exception exception);


		/// <summary>
		/// Logs an Error message.
		/// </summary>
		void Error(Object message);


		/// <summary>
		/// Logs an Exception as an Error message.
		/// </summary>
		void Error(Exception exception);


		/// <summary>
		/// Logs an Exception as an Error message with an associated message.
		/// </summary>
		void Error(Object message, Exception exception);


		/// <summary>
		/// Logs a Fatal message.
		/// </summary>
		void Fatal(Object message);


		/// <summary>
		/// Logs an Exception as a Fatal message.
		/// </summary>
		void Fatal(Exception exception);


		/// <summary>
		/// Logs an Exception as a Fatal message with an associated message.
		/// </summary>
		void Fatal(Object message, Exception exception);
	}
}
