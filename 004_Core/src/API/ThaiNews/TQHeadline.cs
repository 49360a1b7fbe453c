namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>One headline of the Thai news service.</summary>
	public class TQHeadline
	{
		public byte[] NewsID;
		/// <summary>seconds since 1970 (UTC)</summary>
		public int DisplayTime;
		public string Source;
		public string Headline;
		public string Symbol;
		public string Categories;
		public string Keywords;
	}

	/// <summary>A highlighted part of a headline or story: its start and length in characters.</summary>
	public class TQHilite
	{
		public int Position;
		public int Length;
	}
}
