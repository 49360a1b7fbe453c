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
			if (store == null)
				return;
			
			lock (store) {
				try {
					IsolatedStorageFileStream file = new IsolatedStorageFileStream (logFileName, FileMode.OpenOrCreate, FileAccess.Write, store);
					file.Seek (0, SeekOrigin.End);
					StreamWriter sw = new StreamWriter (file);
					sw.Write (DateTime.Now.ToString ("M/dd/yyyy HH:mm:ss.ffff") + " ");
					sw.Write (level.ToString ());
					sw.Write (" - ");
					if (message != null)
						sw.WriteLine (message);
					if (exception != null)
						sw.WriteLine (exception.ToString ());
					else if (message == null)
						sw.WriteLine ("(null)");
					
					sw.Close ();
				} catch {
				}
			}
		}
		
		static IsolatedStorageFile store=null;
		static string logFileName = "SelreVel.log";

		static IsolatedStorageLogger ()
		{
			try {
				store = IsolatedStorageFile.GetUserStoreForApplication ();
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

		}
	}
}
