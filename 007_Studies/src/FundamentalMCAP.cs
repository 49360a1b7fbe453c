/*
 * Shows the fundamental series selected by the "MCAP" suffix as a plain line. Calculate runs
 * BaseCalculation first and fills the line from CalculateFundamental only when that call returns
 * false and DataReady accepts the FundamentalLabel from the parameters.
 */
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    public class FundamentalMCAP : StudyFundamentalData
    {
        public FundamentalMCAP()
        {
            Parameters = new FundamentalMCAPParameters();
            Lines.Add(new StudyLine(Studies.Properties.Resources.Line, 1.0, ThemeColor.BaseLine));
            DefaultScale = AspenScale.AspenScaleDecimal2;
        }

        public override void Calculate(StudyCache cache)
        {
            bool baseLineCalculated = BaseCalculation(cache);

            string fundamentalLabel = ((FundamentalDataParameters)Parameters).FundamentalLabel;

            // When either check fails, this method leaves Line.DataArray untouched.
            if (!baseLineCalculated && DataReady(fundamentalLabel))
            {
                Line.DataArray = CalculateFundamental(cache, fundamentalLabel);
            }
        }

    }

    public class FundamentalMCAPParameters : FundamentalDataParameters
    {
        public FundamentalMCAPParameters()
        {
            suffix = "MCAP";
        }
    }
}
