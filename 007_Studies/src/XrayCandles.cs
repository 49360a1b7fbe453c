/*
 * Draws candles over the price chart through the CandleStudy base, with settings for drawing
 * bodies and shadows. The constructor turns both on, but the nested parameters default DrawShadow
 * to false. Calculate copies both flags from the parameters into the base before calling
 * base.Calculate, so from the first calculation on the parameter values replace the constructor's.
 */
using SelreVel.Windows.Media;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Displays "X-Ray" type candlesticks to highlight price relationship to the open.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	[Primitive(false)]
	public class XrayCandles : CandleStudy
	{
		/// <summary>
		/// Parameters for XrayCandles study.
		/// </summary>
		[DataContract]
		public class XrayCandlesParameters : StudyParameters
		{
			private bool drawBody = true;
			private bool drawShadow = false;

			[DataMember]
			public bool DrawBody
			{
				get { return drawBody; }
				set { drawBody = value; }
			}

			[DataMember]
			public bool DrawShadow
			{
				get { return drawShadow; }
				set { drawShadow = value; }
			}

			public override string GetParamValueLabel()
			{
				return string.Format("");
			}
		}

		public XrayCandles()
			: base()
		{
			Parameters = new XrayCandlesParameters();
			DrawBody = true;
			DrawShadow = true;
		}

		public override void Calculate(StudyCache cache)
		{
			XrayCandlesParameters parameters = (XrayCandlesParameters)Parameters;
			// The flags are copied on every calculation, so parameter edits take effect on the
			// next Calculate.
			DrawBody = parameters.DrawBody;
			DrawShadow = parameters.DrawShadow;
			base.Calculate(cache);
		}
	}
}
