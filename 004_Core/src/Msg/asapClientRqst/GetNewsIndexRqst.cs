using SelreVel.Core.API.Util;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>
	/// Asks for the index of the news stories of a category: category (17), the story to start from
	/// (19, -1: the latest), the mode (23: 0 all, 2 filtered by the filter text at 25).
	/// </summary>
	internal class GetNewsIndexRqst : BaseClientSynchRqst
	{
		private const int CATEGORY_OFFSET = 17;
		private const int START_OFFSET = 19;
		private const int MODE_OFFSET = 23;
		private const int FILTER_OFFSET = 25;
		internal const int MODE_ALL = 0;
		internal const int MODE_FILTERED = 2;

		private readonly IAspenDisposable handler;

		internal GetNewsIndexRqst (byte [] msg) : base (msg)
		{
		}

		internal GetNewsIndexRqst (int category, int startID, int mode, IAspenDisposable handler) : this (category, startID, mode, "", handler)
		{
		}

		internal GetNewsIndexRqst (int category, int startID, int mode, string filter, IAspenDisposable handler)
			: base (FILTER_OFFSET + filter.Length + 1, (byte) ServiceCode.GET_NEWS_INDEX)
		{
			BytePacker.pack2ByteNum (Bytes, CATEGORY_OFFSET, category);
			BytePacker.pack4ByteNum (Bytes, START_OFFSET, startID);
			BytePacker.pack2ByteNum (Bytes, MODE_OFFSET, mode);
			BytePacker.writeString (Bytes, filter, FILTER_OFFSET, filter.Length + 1);
			this.handler = handler;
		}

		internal int Category {
			get { return BytePacker.unpack2ByteNum (Bytes, CATEGORY_OFFSET); }
		}

		internal int StartID {
			get { return BytePacker.unpack4ByteNum (Bytes, START_OFFSET); }
		}

		internal int Mode {
			get { return BytePacker.unpack2ByteNum (Bytes, MODE_OFFSET); }
		}

		internal string Filter {
			get { return BytePacker.unpackString (Bytes, FILTER_OFFSET); }
		}

		/// <summary>the news handler that asked</summary>
		internal IAspenDisposable Handler {
			get { return handler; }
		}

		internal override bool ResponseExpected {
			get { return true; }
		}
	}
}
