/*
 * Ignores names, types and levels: each GetLog call returns a fresh Log that discards everything.
 */
using System;

namespace SelreVel.Logging {

	internal class DefaultLogManager : ILogManager {

		internal DefaultLogManager() {
		}

		public ILog GetLog(string name) {
			return new Log();
		}

		public ILog GetLog(Type type) {
			return new Log();
		}

		public void SetDefaultLogLevel(LogLevel level) {
		}

		public void SetLogLevel(string name, LogLevel level) {
		}
	}
}
