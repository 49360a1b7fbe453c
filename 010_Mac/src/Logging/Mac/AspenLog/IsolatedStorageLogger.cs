/*
 * Appends formatted log lines either to a dated file in a chosen folder or, until one is set, to a
 * single file in the user's isolated store. The static constructor opens the store, and
 * SetLogFolder switches all output to the folder and prunes old day files. Log and SetLogFolder
 * take the same lock, so a write never interleaves with a folder switch.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace SelreVel.Logging.AspenLog
{
	class IsolatedStorageLogger : ILogger
	{
		internal IsolatedStorageLogger ()
		{
		}

		public void Log (LogLevel level, object message, Exception exception)
		{
			// With neither a store nor a folder, messages are dropped silently.
			if (store == null && logFolder == null)
				return;
			
			lock (syncRoot) {
				try {
					// Once set, the folder takes precedence over the store, and the yyyyMMdd stamp
					// of the current local time gives one file per day.
					Stream file = logFolder != null
						? new FileStream (Path.Combine (logFolder, LogFilePrefix + DateTime.Now.ToString ("yyyyMMdd") + ".log"), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite)
						: new IsolatedStorageFileStream (logFileName, FileMode.OpenOrCreate, FileAccess.Write, store);
					// OpenOrCreate does not truncate, so seeking to the end makes each write
					// append.
					file.Seek (0, SeekOrigin.End);
					StreamWriter sw = new StreamWriter (file);
					sw.Write (DateTime.Now.ToString ("M/dd/yyyy HH:mm:ss.ffff") + " ");
					sw.Write (level.ToString ());
					sw.Write (" - ");
					// A line holds the timestamp, the level name, then the message and/or
					// exception text; with both null, "(null)" is written instead.
					if (message != null)
						sw.WriteLine (message);
					if (exception != null)
						sw.WriteLine (exception.ToString ());
					else if (message == null)
						sw.WriteLine ("(null)");
					
					// Closing the writer flushes it and closes the stream; any I/O error is
					// swallowed so logging does not throw to the caller.
					sw.Close ();
				} catch {
				}
			}
		}
		
		static IsolatedStorageFile store=null;
		static string logFileName = "SelreVel.log";
		static readonly object syncRoot = new object ();
		static string logFolder;
		const string LogFilePrefix = "SelreVel_";

		/// <summary>
		/// Writes the log into the folder instead of the isolated store, one file a day,
		/// and deletes the day files older than expireInDay days (none when it is 0 or less).
		/// </summary>
		internal static void SetLogFolder (string folder, int expireInDay)
		{
			Directory.CreateDirectory (folder);
			lock (syncRoot) {
				logFolder = folder;
				if (expireInDay <= 0)
					return;
				// yyyyMMdd strings sort ordinally in date order; with expireInDay 7, day files
				// stamped earlier than seven days ago are deleted.
				string oldest = DateTime.Now.AddDays (-expireInDay).ToString ("yyyyMMdd");
				foreach (string path in Directory.GetFiles (folder, LogFilePrefix + "*.log")) {
					string day = Path.GetFileNameWithoutExtension (path).Substring (LogFilePrefix.Length);
					if (string.CompareOrdinal (day, oldest) < 0)
						File.Delete (path);
				}
			}
		}

		static IsolatedStorageLogger ()
		{
			try {
				// If the store is unavailable, the error is printed and store stays null, so Log
				// drops messages until a folder is set.
				store = IsolatedStorageFile.GetUserStoreForApplication ();
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

		}
	}
}
