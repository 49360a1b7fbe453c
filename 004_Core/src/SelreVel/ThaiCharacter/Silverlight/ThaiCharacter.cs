namespace SelreVel.ThaiCharacter.Silverlight
{
	/// <summary>
	/// The characters of the TIS-620 single-byte Thai code: ThaiCharacterTable[b] is the text of byte b
	/// (ASCII below 0x80, Thai letters U+0E01..U+0E5B for 0xA1..0xFB, "" for the unassigned codes).
	/// </summary>
	public static class ThaiCharacter
	{
		public static readonly string [] ThaiCharacterTable = buildTable ();

		private static string [] buildTable ()
		{
			var table = new string [256];
			for (int b = 0; b < 256; b++) {
				// 0xDB..0xDE stay "" as unassigned codes. For example, 0xA1 maps to U+0E01 and
				// 0xFB to U+0E5B.
				if (b < 0x80)
					table [b] = ((char) b).ToString ();
				else if (b >= 0xA1 && b <= 0xFB && (b < 0xDB || b > 0xDE))
					table [b] = ((char) (0x0E00 + b - 0xA0)).ToString ();
				else
					table [b] = "";
			}
			return table;
		}
	}
}
