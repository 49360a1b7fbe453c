/*
 * Declares an empty chart theme type with only a parameterless constructor.
 */
namespace SelreVel.Charts
{
	public class ChartTheme
	{
		public ChartTheme()
		{
		}
	}
}
