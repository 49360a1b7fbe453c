using System;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	/// <summary>
	/// 10 Notice from Server indicating that the connection is being closed
	/// </summary>
	internal class ClosureNotice : BaseServerNotice {
		
		/// <summary>
		/// The closing text is a string starting right after the common notice header.
		/// </summary>
		internal const int TEXT_OFFSET = 17;
		
		internal ClosureNotice(byte[] msg) : base(msg) {
		}
	
		internal string Text {
			get {
				return BytePacker.unpackString(Bytes, TEXT_OFFSET);
			}
		} // end abstract public String getText();
	
		
		/// <summary>
		/// Whether a reconnect is allowed comes only from ExpFlag0; the text plays no part.
		/// </summary>
		internal bool AllowReconnect {
			get {
				return this.ExpFlag0;
			}
		} // end abstract public boolean allowReconnect()
		
		public override String ToString() {
			return "ClosureNotice [AllowRecon: " + AllowReconnect + "Text: " + Text + "]";
		}
	} // end ClosureNotice class
} // end package
