/*
 * A stochastic study with fixed defaults of 9, 1, 3 and an entry point that swaps in new
 * parameters before calculating.
 */
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    [DataContract]
    [StudyName("FastStochastic")]
    public class FastStochastic : ModifiedStochastic
    {
        public FastStochastic()
        {
            Parameters = new FixedStochasticParameters(9, 1, 3);
        }

        public void Calculate(StudyCache cache, StudyParameters par) 
        {
            Parameters = par;
            Calculate(cache);
        }
    }
}
