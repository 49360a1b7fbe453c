using System.Collections.Generic;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response listing the predefined XTickers: their names from 17, each ended by a zero byte.</summary>
	internal class GetPredefXTickerResp : BaseServerSynchResp
	{
		private const int NAMES_OFFSET = 17;

		internal GetPredefXTickerResp (byte [] msg) : base (msg)
		{
		}

		internal ICollection<string> getPredefinedSet ()
		{
			var names = new List<string> ();
			int offset = NAMES_OFFSET;
			while (offset < Bytes.Length) {
				string name = BytePacker.unpackString (Bytes, offset);
				if (name.Length > 0)
					names.Add (name);
				offset += name.Length + 1;
			}
			return names;
		}
	}
}
