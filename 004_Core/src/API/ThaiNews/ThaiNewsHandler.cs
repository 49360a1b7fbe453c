using System.Collections.Generic;

namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>
	/// The client's side of the Thai news service: its ID, by which a ThaiNewsRqst finds it again when the
	/// answer comes, and the client ID that the service gave it (-1 when not open).
	/// </summary>
	public class ThaiNewsHandler
	{
		private static readonly Dictionary<int, ThaiNewsHandler> handlers = new Dictionary<int, ThaiNewsHandler>();
		private static int nextID;

		public ThaiNewsHandler()
		{
			TQClientID = -1;
			lock (handlers)
			{
				ID = ++nextID;
				handlers[ID] = this;
			}
		}

		public int ID { get; private set; }

		public int TQClientID { get; set; }

		/// <summary>the handler of that ID, null when there is none</summary>
		public static ThaiNewsHandler GetNewsMessageHandler(int id)
		{
			ThaiNewsHandler handler;
			lock (handlers)
			{
				handlers.TryGetValue(id, out handler);
			}
			return handler;
		}
	}
}
