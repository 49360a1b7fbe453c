/*
 * Measures price candles: the signed close minus open difference decides a candle's colour, and
 * high minus low gives its full range.
 */
namespace SelreVel.Studies
{
	using SelreVel.Core.API.Price;
	using SelreVel.Studies.Properties;
	using SelreVel.Windows.Media;

	public static class CandlestickAnatomy
	{
		public static bool IsBlackBody(double open, double close)
		{
			bool isBlackBody = false;
			// Open 10 and close 8 give -2, so the candle is black; equal prices give zero and
			// count as neither black nor white.
			if (GetRealBodyLength(open, close) < 0)
			{
				isBlackBody = true;
			}
			return isBlackBody;
		}

		public static double GetBodyLength(double high, double low)
		{
			return (high - low);
		}

		public static double GetRealBodyLength(double open, double close)
		{
			return (close - open);
		}

		public static bool IsWhiteBody(double open, double close)
		{
			bool isWhiteBody = false;
			if (GetRealBodyLength(open, close) > 0)
			{
				isWhiteBody = true;
			}
			return isWhiteBody;
		}
	}
}
