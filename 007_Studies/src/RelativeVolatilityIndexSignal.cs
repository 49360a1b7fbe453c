/*
 * Marks buy and sell arrows on the price chart where the relative volatility index crosses the
 * configured levels. A private RelativeVolatilityIndex computes the values. A second instance,
 * built as a sub-study in its own panel, displays the index with limit lines taken from the same
 * parameters. The Parameters setter copies changes to that sub-study, and Calculate produces one
 * text entry per bar, which is null where no crossing occurs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	/// <summary>
	/// A SubStudy which displays buy sell arrows for Relative Volatility Index.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class RelativeVolatilityIndexSignal : Study
	{
		/// <summary>
		/// Gets or sets the scale.
		/// </summary>
		/// <value></value>
		[Browsable(false)]
		[IgnoreDataMember]
		[TypeConverter(typeof(StudyScaleConverter))]
		public override AspenScale Scale
		{
			get { return base.Scale; }
			set { base.Scale = value; }
		}

		/// <summary>
		/// Gets or sets the parameters.
		/// </summary>
		/// <value></value>
		public override StudyParameters Parameters
		{
			get { return base.Parameters; }
			set
			{
				base.Parameters = value;

				// GenerateSubStudy applies the same values when it builds the sub-study, so here
				// they are pushed only once a sub-study exists.
				if (ListSubStudy != null && ListSubStudy.Count > 0)
				{
					RelativeVolatilityIndexSignalParameters parms = (RelativeVolatilityIndexSignalParameters) value;

					RelativeVolatilityIndex rvi = (RelativeVolatilityIndex) ListSubStudy[0];
					RelativeVolatilityIndexParameters rviParams = (RelativeVolatilityIndexParameters) rvi.Parameters;
					rviParams.AveragePeriod = parms.AveragePeriod;
					rviParams.AverageType = parms.AverageType;
					rviParams.StdDevPeriod = parms.StdDevPeriod;

					foreach (StudyLine line in rvi.Lines)
					{
						if (line is HorizontalLine)
						{
							// The upper line takes the larger of the two levels and the lower line
							// the smaller, whichever one is bullish. Bullish 30 and bearish 70
							// give upper 70 and lower 30.
							if (line.DataModel.Label == Resources.UpperLimit)
								((HorizontalLine) line).Model.Value = parms.BullishLevel < parms.BearishLevel ? parms.BearishLevel : parms.BullishLevel;
							else if (line.DataModel.Label == Resources.LowerLimit)
								((HorizontalLine) line).Model.Value = parms.BullishLevel < parms.BearishLevel ? parms.BullishLevel : parms.BearishLevel;
						}
					}
				}
			}
		}

		/// <summary>
		/// This instance is used only for calculation and is a different object from the sub-study
		/// in ListSubStudy.
		/// </summary>
		RelativeVolatilityIndex _rvi = new RelativeVolatilityIndex();

		/// <summary>
		/// Relative Volatility Index
		/// </summary>
		public RelativeVolatilityIndexSignal()
		{
			// Parameters must be set before GenerateSubStudy, which reads it to build the
			// sub-study's parameters and limit lines.
			Parameters = new RelativeVolatilityIndexSignalParameters();
			DefaultScale = AspenScale.AspenScaleDecimal4;
			Lines.Add(new TextLine(Resources.RelativeVolatilityIndexSignal_Label));

			GenerateSubStudy();

			IsExpertAdvisor = true;
		}

		private void GenerateSubStudy()
		{
			RelativeVolatilityIndexSignalParameters singalParams = (RelativeVolatilityIndexSignalParameters) Parameters;

			RelativeVolatilityIndexParameters rviParams = new RelativeVolatilityIndexParameters();
			rviParams.AveragePeriod = singalParams.AveragePeriod;
			rviParams.AverageType = singalParams.AverageType;
			rviParams.StdDevPeriod = singalParams.StdDevPeriod;

			RelativeVolatilityIndex rvi = new RelativeVolatilityIndex();
			rvi.Parameters = rviParams;
			rvi.IsSubStudy = true;
			rvi.IsSubPanel = true;
			rvi.ParentStudy = this;

			foreach (StudyLine line in rvi.Lines)
			{
				if (line is HorizontalLine)
				{
					if (line.DataModel.Label == Resources.UpperLimit)
						((HorizontalLine) line).Model.Value = singalParams.BullishLevel < singalParams.BearishLevel ? singalParams.BearishLevel : singalParams.BullishLevel;
					else if (line.DataModel.Label == Resources.LowerLimit)
						((HorizontalLine) line).Model.Value = singalParams.BullishLevel < singalParams.BearishLevel ? singalParams.BullishLevel : singalParams.BearishLevel;
				}
			}

			ListSubStudy = new List<Study>();
			ListSubStudy.Add(rvi);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is expert advisor.
		/// </summary>
		/// <value></value>
		[Browsable(false)]
		public override bool IsExpertAdvisor
		{
			get { return true; }
		}

		private RelativeVolatilityIndex Rvi
		{
			get
			{
				// The instance is recreated if it was cleared, so Calculate always has one to
				// call.
				if (_rvi == null)
					_rvi = new RelativeVolatilityIndex();
				return _rvi;
			}
		}

		/// <summary>
		/// Gets the text line.
		/// </summary>
		/// <value>The text line.</value>
		[Browsable(false)]
		public TextLine TextLine
		{
			get { return (TextLine) Lines[0]; }
		}

		/// <summary>
		/// Calculate.
		/// </summary>
		/// <param name="cache">The cache.</param>
		public override void Calculate(StudyCache cache)
		{
			RelativeVolatilityIndexSignalParameters parms = (RelativeVolatilityIndexSignalParameters) Parameters;

			IList<double> highData = cache.HighSeries;
			IList<double> lowData = cache.LowSeries;

			// The signal parameters are handed to the RVI and become its Parameters, which its
			// Calculate then casts to RelativeVolatilityIndexParameters.
			Rvi.Calculate(cache, parms);
			IList<double> rviSignalData = Rvi.Line.DataArray;

			// Without index, high or low data, the text line is cleared and no arrows are drawn.
			if (rviSignalData == null || highData == null || lowData == null)
			{
				TextLine.TextArray = null;
				return;
			}

			int count = rviSignalData.Count;

			List<StudyText> textList = new List<StudyText>(count);

			var timeData = cache.TimeSeries;
			IList<double> closeData = cache.CloseSeries;

			for (int i = 0; i < count; i++)
			{
				double val;

				StudyText studyText = null;

				val = GetPrevData(rviSignalData, i - 1);

				// The check i - 1 >= 0 stops the first bar, which has no predecessor, from
				// producing a signal.
				if (!double.IsNaN(val) && !double.IsNaN(rviSignalData[i]) && i - 1 >= 0)
				{
					// A bullish signal needs the index to move from at or below BullishLevel to
					// above it, such as 18 then 23 with a level of 20, and its arrow sits at the
					// bar's low. A bearish signal mirrors this for a drop below BearishLevel and
					// sits at the bar's high.
					if (rviSignalData[i] > parms.BullishLevel && val <= parms.BullishLevel)
					{
						studyText = new StudyText
						{
							Text = parms.UpLabel,
							Price = lowData != null && i < lowData.Count ? lowData[i] : double.NaN,
							DrawArrow = true,
							Color = parms.UpColor,
							VerticalAlignment = VerticalAlignment.Top
						};
					}
					else if (rviSignalData[i] < parms.BearishLevel && val >= parms.BearishLevel)
					{
						studyText = new StudyText
						{
							Text = parms.DownLabel,
							Price = highData != null && i < highData.Count ? highData[i] : double.NaN,
							DrawArrow = true,
							Color = parms.DownColor,
							VerticalAlignment = VerticalAlignment.Bottom
						};
					}

				}

				// A null entry is added for bars without a signal, which keeps textList aligned
				// one to one with the index bars.
				textList.Add(studyText);
			}

			TextLine.TextArray = textList;
		}
	}
}
