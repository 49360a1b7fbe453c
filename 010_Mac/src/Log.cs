/*
 * Null-object ILog: every level check reports false and every logging call returns without doing
 * anything, so callers can log unconditionally without checking for a real logger.
 */
using System;

namespace SelreVel.Logging {

	/// <summary>
	/// Log implementation that does nothing.
	/// </summary>
	internal class Log : ILog {

		internal Log() {
		}

		/// <summary>
		/// Name is null here, unlike LogImp, so code that keys on the name must allow for it.
		/// </summary>
		public string Name { get { return null; } }

		/// <summary>
		/// All five flags stay false whatever level is set elsewhere, so message building guarded
		/// by them is skipped entirely.
		/// </summary>
		public bool IsDebugEnabled { get { return false; } }
		public bool IsInfoEnabled { get { return false; } }
		public bool IsWarnEnabled { get { return false; } }
		public bool IsErrorEnabled { get { return false; } }
		public bool IsFatalEnabled { get { return false; } }

		/// <summary>
		/// Arguments, null ones included, are ignored; nothing is written or thrown.
		/// </summary>
		public void Debug(Object message) {
		}

		public void Debug(Exception exception) {
		}

		public void Debug(Object message, Exception exception) {
		}

		public void Info(Object message) {
		}

		public void Info(Exception exception) {
		}

		public void Info(Object message, Exception exception) {
		}

		public void Warn(Object message) {
		}

		public void Warn(Exception exception) {
		}

		public void Warn(Object message, Exception exception) {
		}

		public void Error(Object message) {
		}

		public void Error(Exception exception) {
		}

		public void Error(Object message, Exception exception) {
		}

		public void Fatal(Object message) {
		}

		public void Fatal(Exception exception) {
		}

		public void Fatal(Object message, Exception exception) {
		}
	}
}
