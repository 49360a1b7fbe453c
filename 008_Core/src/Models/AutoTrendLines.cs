/*
 * ChannelLines variant with the same two range segments, registered under its own model id and
 * kept by RemoveAllOnExpressionChanged.
 */
namespace SelreVel.TrendLines.Models
{
	public class AutoTrendLines : ChannelLines
	{
		public AutoTrendLines()
		{
		}
	}
}
