/*
 * Places buy and sell markers on the price chart when Williams %R crosses its oversold or
 * overbought level. The parameters add the two levels (defaults -20 and -80), marker colors and
 * hex-string forms of those colors to the inherited period. A WilliamsPercentRange sub-study,
 * built in the constructor and kept in step by the Parameters setter, shows the oscillator in its
 * own panel with its limit lines moved to these levels. A separate private instance computes the
 * values the markers are based on. Calculate compares each bar's %R with the previous value and
 * yields one marker or null per bar.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using SelreVel.Core.API.Price;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class WilliamsPercentRSignalParameters : PeriodParameters
	{
		private ThemeColor downColor = ThemeColor.Accent5;
		private ThemeColor upColor = ThemeColor.AlternateAccent1;

		private int _overboughtLevel = -20;
		private int _overSoldLevel = -80;

		/// <summary>
		/// Hidden from the property grid by Browsable(false) but still serialized.
		/// </summary>
		[Browsable(false)]
		[DataMember]
		public override bool GapFill
		{
			get
			{
				return base.GapFill;
			}

			set
			{
				base.GapFill = value;
			}
		}

		[DataMember]
		public int OverboughtLevel
		{
			get
			{
				return _overboughtLevel;
			}
			set
			{
				_overboughtLevel = value;
			}
		}

		[DataMember]
		public int OverSoldLevel
		{
			get
			{
				return _overSoldLevel;
			}
			set
			{
				_overSoldLevel = value;
			}
		}

		[DataMember]
		public ThemeColor DownColor
		{
			get
			{
				return downColor;
			}

			set
			{
				downColor = value;
			}
		}

		[DataMember]
		public ThemeColor UpColor
		{
			get
			{
				return upColor;
			}

			set
			{
				upColor = value;
			}
		}

		/// <summary>
		/// A string form of DownColor using ToHexColor and ToThemeColor; setting it replaces
		/// DownColor.
		/// </summary>
		[DataMember]
		public string DownColorStr
		{
			get
			{
				return DownColor.ToHexColor();
			}

			set
			{
				DownColor = value.ToThemeColor();
			}
		}

		/// <summary>
		/// Same string round trip as DownColorStr, for UpColor.
		/// </summary>
		[DataMember]
		public string UpColorStr
		{
			get
			{
				return UpColor.ToHexColor();
			}

			set
			{
				UpColor = value.ToThemeColor();
			}
		}
	}

	/// <summary>
	/// Williams % Range (%R) Signal indicator.
	/// </summary>
	[DataContract]
	[Overlay(true)]
	public class WilliamsPercentRSignal : Study
	{
		/// <summary>
		/// Used only by Calculate and separate from the panel sub-study, so both keep their own
		/// output.
		/// </summary>
		private WilliamsPercentRange _PCTR = new WilliamsPercentRange();

		public WilliamsPercentRSignal()
			: base()
		{
			// GenerateSubStudy reads Parameters, so they must be assigned before it runs.
			Parameters = new WilliamsPercentRSignalParameters();
			DefaultScale = AspenScale.AspenScaleDecimal4;
			Lines.Add(new TextLine(Studies.Properties.Resources.WilliamsPercentRSignal_Label));
			GenerateSubStudy();
			IsExpertAdvisor = true;
		}

		/// <summary>
		/// Builds the panel sub-study with its own PeriodParameters copy of the period and links it
		/// to this study as parent. Its horizontal lines labelled UpperLimit and LowerLimit are
		/// moved to the overbought and oversold levels. ListSubStudy is then replaced by a list
		/// holding only this sub-study.
		/// </summary>
		private void GenerateSubStudy()
		{
			WilliamsPercentRSignalParameters param = (WilliamsPercentRSignalParameters)Parameters;
			PeriodParameters subParam = new PeriodParameters();
			subParam.Period = param.Period;
			WilliamsPercentRange subStudy = new WilliamsPercentRange();
			subStudy.Parameters = subParam;
			subStudy.IsSubStudy = true;
			subStudy.IsSubPanel = true;
			subStudy.ParentStudy = this;
			// Limit lines are found by comparing each line's label with the resource strings, so a
			// relabelled line would keep its default value.
			foreach (StudyLine line in subStudy.Lines)
			{
				if (line is HorizontalLine)
				{
					if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
					{
						((HorizontalLine)line).Model.Value = param.OverboughtLevel;
					}
					else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
					{
						((HorizontalLine)line).Model.Value = param.OverSoldLevel;
					}
				}
			}
			
			ListSubStudy = new List<Study>();
			ListSubStudy.Add(subStudy);
		}

		[Browsable(false)]
		public override bool IsExpertAdvisor
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Recreates the instance when the field is null, as can happen when data contract
		/// deserialization skips field initializers.
		/// </summary>
		private WilliamsPercentRange PCTR
		{
			get
			{
				if (_PCTR == null)
				{
					_PCTR = new WilliamsPercentRange();
				}
				return _PCTR;
			}
		}

		[Browsable(false)]
		public TextLine TextLine
		{
			get
			{
				// The text line is the single line added in the constructor.
				return (TextLine)Lines[0];
			}
		}

		[Browsable(false)]
		[IgnoreDataMember]
		[TypeConverter(typeof(StudyScaleConverter))]
		public override AspenScale Scale
		{
			get
			{
				return base.Scale;
			}

			set
			{
				base.Scale = value;
			}
		}

		public override StudyParameters Parameters
		{
			get
			{
				return base.Parameters;
			}

			// After storing the value, an existing sub-study is updated in place: the period goes
			// into its current parameters object and the limit lines move to the new levels. The
			// value is cast to WilliamsPercentRSignalParameters, so any other type throws once a
			// sub-study exists.
			set
			{
				base.Parameters = value;
				if (ListSubStudy != null && ListSubStudy.Count > 0)
				{
					WilliamsPercentRSignalParameters param = (WilliamsPercentRSignalParameters)value;
					WilliamsPercentRange subStudy = (WilliamsPercentRange)ListSubStudy[0];
					((PeriodParameters)ListSubStudy[0].Parameters).Period = param.Period;
					foreach (StudyLine line in subStudy.Lines)
					{
						if (line is HorizontalLine)
						{
							if (line.DataModel.Label == Studies.Properties.Resources.UpperLimit)
							{
								((HorizontalLine)line).Model.Value = param.OverboughtLevel;
							}
							else if (line.DataModel.Label == Studies.Properties.Resources.LowerLimit)
							{
								((HorizontalLine)line).Model.Value = param.OverSoldLevel;
							}
						}
					}
				}
			}
		}

		public override void Calculate(StudyCache cache)
		{
			WilliamsPercentRSignalParameters param = (WilliamsPercentRSignalParameters)Parameters;
			IList<double> highs = cache.HighSeries;
			IList<double> lows = cache.LowSeries;
			// The signal parameters are passed straight to the private instance, which stores them
			// and reads the period through a PeriodParameters cast; this works because the signal
			// parameters derive from PeriodParameters.
			PCTR.Calculate(cache, param);

			IList<double> results = PCTR.Line.DataArray;
		    IList<double> closes = cache.CloseSeries;
		    var time = cache.TimeSeries;
			// Without %R values, highs or lows there are no markers at all.
			if (results == null || highs == null || lows == null)
			{
			    TextLine.TextArray = null;
			    return;
			}
		    // The loop emits one entry per %R value, with null where there is no signal, so marker
		    // indices match bar indices.
		    int inputLength = results.Count;
		    List<StudyText> result = new List<StudyText>(inputLength);
		    for( int i=0 ; i<inputLength; i++ )
			    {
		        StudyText textLine = null;
			    double prevValue = GetPrevData(results, i-1);
			    // No signal is possible when either the previous or the current value is NaN.
			    if(!double.IsNaN(prevValue) && !double.IsNaN(results[i]))
						{
			            //buy signal
			        if (results[i] >= param.OverSoldLevel && prevValue < param.OverSoldLevel)
			            {
			                textLine = new StudyText();
			                textLine.Text = "%R > " + param.OverSoldLevel;
			                // The price falls back to NaN when the bar index lies beyond the lows
			                // list.
			                textLine.Price = (lows != null && i < lows.Count) ? lows[i] : double.NaN;
			                textLine.DrawArrow = true;
			                textLine.Color = param.UpColor;
			                textLine.VerticalAlignment = VerticalAlignment.Top;
			            }
			            //sell signal
			        else if (results[i] <= param.OverboughtLevel && prevValue > param.OverboughtLevel)
			            {
			                textLine = new StudyText();
			                textLine.Text = "%R < " + param.OverboughtLevel;
			                textLine.Price = (highs != null && i < highs.Count) ? highs[i] : double.NaN;
			                textLine.DrawArrow = true;
			                textLine.Color = param.DownColor;
			                textLine.VerticalAlignment = VerticalAlignment.Bottom;
			            }
			        }
			    result.Add(textLine);
		    }
			TextLine.TextArray = result;
			return;
		}
	}
}
