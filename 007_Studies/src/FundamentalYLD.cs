/*
 * Shows the fundamental series selected by the "YLD" suffix as a plain line. Calculate runs
 * BaseCalculation first and fills the line from CalculateFundamental only when that call returns
 * false and DataReady accepts the FundamentalLabel from the parameters.
 */
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    public class FundamentalYLD : StudyFundamentalData
    {
        public FundamentalYLD()
        {
            Parameters = new FundamentalYLDParameters();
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

    public class FundamentalYLDParameters : FundamentalDataParameters
    {
        public FundamentalYLDParameters()
        {
            suffix = "YLD";
        }
    }
}
