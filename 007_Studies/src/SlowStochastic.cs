/*
 * The modified stochastic study, started with FixedStochasticParameters(9, 3, 3) in place of its
 * default parameters.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for SlowStochastic.
	/// </summary>
	[DataContract(),StudyName("SlowStochastic")]

	public class SlowStochastic : ModifiedStochastic
	{
		public SlowStochastic()
		{
			Parameters = new FixedStochasticParameters(9, 3, 3);
		}
	}
}
