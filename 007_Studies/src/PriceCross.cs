/*
 * Marks the bars where a chosen price series crosses its moving average, placing an up or down
 * text marker with an arrow on each such bar. The study owns one moving-average sub-study whose
 * settings follow its own. Both constructors set Parameters first and then build the sub-study
 * from them. Later Parameters assignments copy average type, period and price into it. Calculate
 * recomputes the average from the cache instead of reading the sub-study, then turns the cross
 * series into one text entry per bar.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;

using SelreVel.Utilities;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class PriceCross : Study
	{
		[Browsable(false)]
		[IgnoreDataMember]
		[TypeConverter(typeof(StudyScaleConverter))]
		public override AspenScale Scale
		{
			get { return base.Scale; }
			set { base.Scale = value; }
		}

		public override StudyParameters Parameters
		{
			get { return base.Parameters; }
			set
			{
				base.Parameters = value;

				// During construction ListSubStudy is still null, so the first assignment only
				// stores the parameters; GenerateSubStudy runs afterwards and reads them back. The
				// value must be a PriceCrossParameters and the first sub-study must hold
				// MovingAverageParameters, or the casts throw.
				if (ListSubStudy != null && ListSubStudy.Count > 0)
				{
					PriceCrossParameters param = (PriceCrossParameters)value;
					MovingAverageParameters param2 = (MovingAverageParameters)ListSubStudy[0].Parameters;

					param2.AverageType = param.AverageType;
					param2.Period = param.Period;
					param2.Price = param.Price;

				}

			}
		}

		public PriceCross() : base()
		{
			Parameters = new PriceCrossParameters();
			DefaultScale = AspenScale.AspenScaleDecimal4;

			Lines.Add(new TextLine(Studies.Properties.Resources.PriceCross_Label));

			GenerateSubStudy();

			IsExpertAdvisor = true;
		}

		public PriceCross(MovingAverageType type, int period, DataSeries price)
			: base()
		{
			PriceCrossParameters param = new PriceCrossParameters()
			{
				AverageType = type,
				Period = period,
				Price = price
			};

			Parameters = param;

			DefaultScale = AspenScale.AspenScaleDecimal4;

			Lines.Add(new TextLine(Studies.Properties.Resources.PriceCross_Label));

			GenerateSubStudy();

			IsExpertAdvisor = true;
		}

		#region private methods
		private void GenerateSubStudy()
		{
			PriceCrossParameters param = (PriceCrossParameters)this.Parameters;

			MovingAverageParameters param2 = new MovingAverageParameters()
			{
				AverageType = param.AverageType,
				Period = param.Period,
				Price = param.Price
			};

			MovingAverage ma = new MovingAverage()
			{
				Parameters = param2,
				IsSubStudy = true,
				IsSubPanel = false,
				ParentStudy = this
			};

			// Replaces any earlier list, so calling this again leaves exactly one moving-average
			// child.
			ListSubStudy = new List<Study>();
			ListSubStudy.Add(ma);
		}
		#endregion

		#region public properties

		[Browsable(false)]
		public override bool IsExpertAdvisor
		{
			get { return true; }
		}

		[Browsable(false)]
		public TextLine TextLine
		{
			get { return (TextLine)Lines[0]; }
		}
		#endregion

		/// <summary>Calculate study series values</summary>
		public override void Calculate(StudyCache cache)
		{
			PriceCrossParameters param = (PriceCrossParameters)Parameters;

			IList<double> highSeries = cache.HighSeries;
			IList<double> lowSeries = cache.LowSeries;

			IList<double> dataSeries = GetDataSeries(cache, param.Price);

			IList<double> MASeries = MovingAverage.CalculateMovingAverage(dataSeries, param.AverageType, param.Period, param.GapFill);

			// With no average there can be no crosses, so the text line is cleared rather than
			// keeping markers from an earlier calculation.
			if (MASeries == null)
			{
				TextLine.TextArray = null;
				return;
			}

			IList<double> cross = Function.Cross(dataSeries, MASeries);

			int density = cross.Count;

			List<StudyText> list = new List<StudyText>(density);

			for (int i = 0; i < density; i++)
			{
				StudyText text = null;

				double c = cross[i];

				// A cross value of 1.0 gives the up marker, anchored at the bar's low and aligned
				// to the top. A value of -1.0 gives the down marker at the bar's high. Any other
				// value adds a null entry, so the list stays indexed by bar. When the low or high
				// series is missing or shorter than the cross series, the marker price is NaN.
				if (c == 1.0)
				{
					text = new StudyText();
					text.Text = param.UpLabel;
					text.Price = (lowSeries != null && i < lowSeries.Count) ? lowSeries[i] : double.NaN;
					text.DrawArrow = true;
					text.Color = param.UpColor;
					text.VerticalAlignment = VerticalAlignment.Top;
				}
				else if (c == -1.0)
				{
					text = new StudyText();
					text.Text = param.DownLabel;
					text.Price = (highSeries != null && i < highSeries.Count) ? highSeries[i] : double.NaN;
					text.DrawArrow = true;
					text.Color = param.DownColor;
					text.VerticalAlignment = VerticalAlignment.Bottom;
				}

				list.Add(text);
			}

			TextLine.TextArray = list;
		}
	}
}
