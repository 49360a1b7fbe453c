using System;
using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice {
	using BytePacker = Util.BytePacker;

	internal class AlertNotice : BaseServerNotice {

		private const int HANDLE_LEN = 4;
        private const int HANDLE_OFFSET = 17;
		private const int TEXT_OFFSET = 21;

		internal const int DISPLAY_NOTICE = 1;
		internal const int ERASE_NOTICE = 0;

		internal const int DISPLAY_ON_STATUS_BAR = 1;
		internal const int SHORT_TIMEOUT = 2;
		internal const int LONG_TIMEOUT = 3;
		internal const int MAX_TIMEOUT = 0x7fff7fff; 

		/// <summary>
		/// A body ending at or before byte 21, or with byte 21 equal to 1, yields empty text.
		/// </summary>
		internal AlertNotice(byte[] msg) : base(msg) {
			if (Bytes.Length <= TEXT_OFFSET) {
				text = "";	// Erase 
				return;
			}
			if (Bytes[TEXT_OFFSET] == 1) {
				text = "";	// Erase 
				return;
			}
			int textOffset = 0;
			// Leading bytes of value 0 to 3, the ones Timeout and DisplayOnStatusBar read, are
			// skipped. If nothing else follows, the text is empty.
			while (((TEXT_OFFSET + textOffset) < Bytes.Length) && (Bytes[TEXT_OFFSET + textOffset] <= 3)) {
				textOffset++;
			}
			string global = null;
			global = unpackThaiString(Bytes, TEXT_OFFSET + textOffset);
			if (global != null) {
				// Everything up to the first colon is dropped, and the rest may be
				// "text|fore|back". For example, "A:Hi|3|-1" gives "Hi" with foreground 3, and the
				// background stays 12.
				if (global.Contains(":")) {
					global = global.Substring(global.IndexOf(":") + 1);
				}
				if (global.Contains("|")) {
					String[] textAndColor = global.Split(char.Parse("|"));
					global = textAndColor[0];
					// A missing or non-numeric colour part throws here and is ignored, so the
					// default stays.
					try {
						if (Convert.ToInt32(textAndColor[1]) != -1) {
							brushForeGround = Convert.ToInt32(textAndColor[1]);
						}
					} catch (Exception) {
					}
					try {
						if (Convert.ToInt32(textAndColor[2]) != -1) {
							brushBackGround = Convert.ToInt32(textAndColor[2]);
						}
					} catch (Exception) {
					}
				}
			}
			text = global;
		} 	// end constructor

		/// <summary>
		/// returns the alert handle number.
		/// </summary>
		internal Int32 Handle {
			get {
                return BytePacker.unpack4ByteNum(Bytes, HANDLE_OFFSET);
			}
		} // end Handle


		/// <summary>
		/// returns the text string. Multiple lines return a multiple-line string
		/// using "\n" as a line.
		/// </summary>
		private String text = "";
		public String Text {
			get {
				return text;
			}
		} // end Text

		/// <summary>
		/// returns the display brush foreground number.
		/// </summary>
		public Int32 brushForeGround = 14;
		public Int32 BrushForeGround {
			get {
				return brushForeGround;
			}
		} // end display brush

		/// <summary>
		/// returns the display brush background number.
		/// </summary>
		public Int32 brushBackGround = 12;
		public Int32 BrushBackGround {
			get {
				return brushBackGround;
			}
		} // end display brush

		internal String unpackThaiString(byte[] msg, int offset) {
			StringBuilder strbuilder = new StringBuilder();
			char thaiChar;

			// Stops at the first zero byte or the end; the table must cover indexes 1 to 255.
			for (int i = offset; i < msg.Length; i++) {
				if (msg[i] == 0) {
					break;
				} else {
					thaiChar = (char)(msg[i] & 255);
					strbuilder.Append(ThaiCharacter.Silverlight.ThaiCharacter.ThaiCharacterTable[thaiChar]);
				}
			}
			return strbuilder.ToString();
		}

		/// <summary>
		/// return the display status bar internal value.
		/// </summary>
		internal bool DisplayOnStatusBar {
			get {
				// Needs at least 23 bytes so that both flag bytes, 21 and 22, exist.
				if (Bytes.Length > 21 + 1) {
					if (Bytes[TEXT_OFFSET] == 1) { 		// Erase
						return true;
					} else if (Bytes[TEXT_OFFSET + 1] == 1) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// return the time out internal value.
		/// </summary>
		internal Int32 Timeout {
			get {
				if (Bytes.Length > 21 + 1) {
					int Timeout = Bytes[TEXT_OFFSET];
					// Only 2 and 3 are passed through; anything else gives MAX_TIMEOUT.
					if (Timeout == SHORT_TIMEOUT || Timeout == LONG_TIMEOUT)
						return Timeout;
				}
				return MAX_TIMEOUT;
			}
		}

		/// <summary>
		/// return true if this is an erase status notice.
		/// </summary>
		internal bool Erase {
			// Read from QData, independent of the byte-21 test the constructor uses to clear the
			// text.
			get {
				return (this.QData == ERASE_NOTICE);
			}
		}

		internal override bool sendIfNotValidated() {
			return true;
		}

		public override string ToString() {
			return "AlertNotice [Handle: 0x" + Convert.ToString(Handle,16) + ", Erase: " + Erase + ", DisplayOnStatusBar: " +
			  DisplayOnStatusBar + ", Timeout: 0x" + Convert.ToString(Timeout,16) + ", Text: " + Text + ", " + base.ToString() + "]";
		}
	} // end class AlertNotice
} // end pkg
