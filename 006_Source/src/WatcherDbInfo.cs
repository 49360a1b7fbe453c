namespace SQLiteEntity
{
	/// <summary>
	/// Called back with a request whose TSS response has been handled, and its watcher.
	/// </summary>
	public delegate void TSSDataResponseDelegate (TSSRequestMessage request, WatcherDbInfo watcher);

	/// <summary>
	/// Watches a TSS request until its response is handled.
	/// </summary>
	public class WatcherDbInfo
	{
		public TSSRequestMessage Request;
		public bool Success;

		/// <summary>
		/// Copies both fields. Request is the same object afterwards, not a copy of the message.
		/// </summary>
		public void Clone (WatcherDbInfo watcher)
		{
			Request = watcher.Request;
			Success = watcher.Success;
		}
	}
}
