/*
 * Shows the fundamental series selected by the "NN" suffix as a histogram with a separate down
 * color. Calculate fills the line only when BaseCalculation returns false and DataReady accepts
 * the FundamentalLabel from the parameters, and then applies display colors.
 */
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    public class FundamentalNN : StudyFundamentalData
    {
        public FundamentalNN()
        {
            Parameters = new FundamentalNNParameters();
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines.Add(new StudyLine(Studies.Properties.Resources.Line, 1.0, ThemeColor.BaseLine, PlotType.Histogram));
            // The line turns on the down color and uses ThemeColor.Down for it, keeping BaseLine
            // as the main color.
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.BaseLine;
            Lines[0].DownColor = ThemeColor.Down;
        }

        public override void Calculate(StudyCache cache)
        {
            bool baseLineCalculated = BaseCalculation(cache);

            string fundamentalLabel = ((FundamentalDataParameters)Parameters).FundamentalLabel;

            if (!baseLineCalculated && DataReady(fundamentalLabel))
            {
                Line.DataArray = CalculateFundamental(cache, fundamentalLabel);

                // SetDisplayColor runs only for a non-null series, so a null result leaves the
                // colors as they were.
                if (Line.DataArray != null)
                {
                    Function.SetDisplayColor(Line, true, 0);
                }
            }
        }

    }

    public class FundamentalNNParameters : FundamentalDataParameters
    {
        public FundamentalNNParameters()
        {
            suffix = "NN";
        }
    }


}
