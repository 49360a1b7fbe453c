/*
 * Computes acceleration by running Momentum.Calculate twice: first over Period1 on the chosen
 * price series, then over Period2 on that result. The output goes to the single plotted line, and
 * a dashed horizontal line at 0 serves as a reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.BarCaches;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	[ApplicationCategory("MarketVelocity")]
	[ApplicationCategory("OverboughtOversold")]
	public class Acceleration : Study
	{
		public Acceleration() : base()
		{
			// Parameters must be set before Calculate runs, because Calculate casts it straight to
			// AccelerationParameters.
			this.Parameters = new AccelerationParameters();			
			this.DefaultScale = AspenScale.AspenScaleDecimal2;
			
			this.Lines.AddRange(new StudyLine[]
			{
				new StudyLine(Studies.Properties.Resources.Acc, 1, Windows.Media.ThemeColor.ST_SerieColor16, PlotType.Line),
				new HorizontalLine(Studies.Properties.Resources.Zero, 0, Windows.Media.ThemeColor.ST_AxisLineColor11, DashStyles.Dash),
			});
		}

		public override void Calculate(StudyCache cache)
		{
			AccelerationParameters parameters = (AccelerationParameters)Parameters;
			IList<double> momentumSeries = Momentum.Calculate(cache.GetDataSeries(this, parameters.Price), parameters.Period1);
			Line.DataArray = Momentum.Calculate(momentumSeries, parameters.Period2);
		}
	}
}
