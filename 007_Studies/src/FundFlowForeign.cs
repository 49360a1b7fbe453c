/*
 * Plots one fund-flow series as a histogram line with separate up and down colors. FundFlowForeign
 * does the calculation, and each subclass only swaps in parameters with a different symbol and
 * suffix pair, so all the variants share the same line setup and Calculate path. The parameters
 * class writes its constructor arguments into the symbol and suffix fields it inherits, with "SET"
 * and "VFN" as the defaults.
 */
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    public class FundFlowForeign : StudyFundFlowData
    {
        public FundFlowForeign()
        {
            // Subclass constructors run after this one and replace these default parameters; the
            // line settings made here stay as they are.
            Parameters = new FundFlowForeignParameters();
            Lines.Add(new StudyLine(Studies.Properties.Resources.Line, 1.0, ThemeColor.BaseLine, PlotType.Histogram));
            DefaultScale = AspenScale.AspenScaleDecimal2;
            Lines[0].UseDownColor = true;
            Lines[0].Color = ThemeColor.BaseLine;
            Lines[0].DownColor = ThemeColor.Down;
        }

        public override void Calculate(StudyCache cache)
        {
            // BaseCalculation runs first; the fund-flow series is computed only when it returns
            // false and FirstInstUpdate is set.
            bool baseLineCalculated = BaseCalculation(cache);

            // The as-cast yields null for any other parameter type, and the FundFlowSymbol access
            // below would then throw.
            FundFlowForeignParameters parameters = Parameters as FundFlowForeignParameters;

            if (!baseLineCalculated && FirstInstUpdate != null)
            {
                Line.DataArray = CalculateFundFlow(cache, parameters.FundFlowSymbol);

                if (Line.DataArray != null)
                {
                    // Display colors are applied only when a series was produced.
                    Function.SetDisplayColor(Line, true, 0);
                }
            }
        }

    }

    public class FundFlowForeignParameters : FundFlowDataParameters
    {
        public FundFlowForeignParameters()
        {
            symbol = "SET";
            suffix = "VFN";
        }

        /// <summary>
        /// Keeps the default symbol and changes only the suffix.
        /// </summary>
        public FundFlowForeignParameters(string setSuffix)
        {
            symbol = "SET";
            suffix = setSuffix;
        }

        public FundFlowForeignParameters(string setSymbol, string setSuffix)
        {
            symbol = setSymbol;
            suffix = setSuffix;
        }
    }

    public class FundFlowInstitution : FundFlowForeign
    {
        /// <summary>
        /// By this point the base constructor has already built the histogram line and the default
        /// parameters, so only the parameters are replaced.
        /// </summary>
        public FundFlowInstitution()
        {
            Parameters = new FundFlowForeignParameters("VIN");
        }
    }

    public class FundFlowProprietary : FundFlowForeign
    {
        public FundFlowProprietary()
        {
            Parameters = new FundFlowForeignParameters("VPN");
        }
    }

    public class FundFlowIndividual : FundFlowForeign
    {
        public FundFlowIndividual()
        {
            Parameters = new FundFlowForeignParameters("VCN");
        }
    }

    public class FundFlowForeignTFEX : FundFlowForeign
    {
        public FundFlowForeignTFEX()
        {
            Parameters = new FundFlowForeignParameters("S50", "CFN");
        }
    }

    public class FundFlowInstitutionTFEX : FundFlowForeign
    {
        public FundFlowInstitutionTFEX()
        {
            Parameters = new FundFlowForeignParameters("S50", "CIN");
        }
    }

    public class FundFlowIndividualTFEX : FundFlowForeign
    {
        public FundFlowIndividualTFEX()
        {
            Parameters = new FundFlowForeignParameters("S50", "CCN");
        }
    }
}
