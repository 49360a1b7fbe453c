/*
 * Produces arrow labels where the close crosses the parabolic series. Calculate runs a private
 * Parabolic with this study's parameters and walks the closes. It emits an up label at the low
 * when the close moves above the series, a down label at the high when it moves below, and null
 * elsewhere. A separate Parabolic sub-study is built in the constructor and kept in step with the
 * parameters by the Parameters setter.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using SelreVel.Core.API.Price;
using System.ComponentModel;
using SelreVel.Windows.Media;
using System.Windows;
using SelreVel.Utilities;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
	[DataContract]
	[Overlay(true)]
	public class ParabolicSignal : Study
	{
		private Parabolic _pb = new Parabolic();

		public ParabolicSignal()
		{
			Parameters = new ParabolicSignalParameters();
			DefaultScale = AspenScale.AspenScaleDecimal4;
			Lines.Add(new TextLine(Studies.Properties.Resources.ParabolicSignal_Label));
			GenerateSubStudy();
			IsExpertAdvisor = true;
		}

		private void GenerateSubStudy()
		{
			ParabolicSignalParameters psp = (ParabolicSignalParameters)Parameters;
			ParabolicParameters pp = new ParabolicParameters();
			pp.Accelerator = psp.Accelerator;
			pp.Limit = psp.Limit;
			Parabolic pab = new Parabolic();
			pab.Parameters = pp;
			pab.IsSubStudy = true;
			pab.IsSubPanel = false;
			pab.ParentStudy = this;
			// Replaces any existing sub-study list with one that holds only this Parabolic, fed
			// with copies of the current step and cap.
			ListSubStudy = new List<Study>();
			ListSubStudy.Add(pab);
		}

		public override StudyParameters Parameters
		{
			get
			{
				return base.Parameters;
			}
			set
			{
				base.Parameters = value;
				// The list can be null or empty, as when the constructor assigns Parameters before
				// GenerateSubStudy. The value must be ParabolicSignalParameters or the cast
				// throws, and only Accelerator and Limit are copied into the sub-study's own
				// parameter object.
				if (ListSubStudy != null && ListSubStudy.Count > 0)
				{
					ParabolicSignalParameters psp = (ParabolicSignalParameters)value;
					ParabolicParameters pp = (ParabolicParameters)ListSubStudy[0].Parameters;
					pp.Accelerator = psp.Accelerator;
					pp.Limit = psp.Limit;
				}
			}
		}

		[Browsable(false)]
		public override bool IsExpertAdvisor
		{
			get { return true; }
		}
		[Browsable(false)]
		public TextLine TextLine {get {return (TextLine) Lines[0]; }}

		private Parabolic Pb
		{
			get
			{
				if (_pb == null)
				{
					_pb = new Parabolic();
				}
				return _pb;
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
		public override void Calculate(StudyCache cache)
		{
			ParabolicSignalParameters p = (ParabolicSignalParameters)Parameters;
			IList<double> highs = cache.HighSeries, lows = cache.LowSeries, closes = cache.CloseSeries;
			// The parameters pass straight through because ParabolicSignalParameters derives from
			// ParabolicParameters.
			Pb.Calculate(cache, p);
			IList<double> sar = Pb.Line.DataArray;
			if (sar == null)
			{
				this.TextLine.TextArray = null;
				return;
			}
			int count = closes.Count;
			List<StudyText> labels = new List<StudyText>(count);
			double prevTr, prevClose;
			for (int i = 0; i < count; i++)
			{
				StudyText text = null;
				// Because Parabolic's output is shifted one bar, sar[i] is the value computed from
				// bar i-1, and each close is compared with it against the previous bar's pair.
				prevTr = GetPrevData(sar, i - 1);
				prevClose = GetPrevData(closes, i - 1);
				if (i <= closes.Count &&
					!double.IsNaN(prevTr) && !double.IsNaN(prevClose) &&
					!double.IsNaN(closes[i]) && !double.IsNaN(sar[i]))
				{
					if (closes[i] > sar[i] &&
						prevClose <= prevTr)
					{
						text = new StudyText();
						text.Text = p.UpLabel;
						text.Price = (lows != null && i < lows.Count) ? lows[i] : double.NaN;
						text.DrawArrow = true;
						text.Color = p.UpColor;
						text.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					}
					else
						if (closes[i] < sar[i] && prevClose >= prevTr)
						{
							text = new StudyText();
							text.Text = p.DownLabel;
							text.Price = (highs != null && i < highs.Count) ? highs[i] : double.NaN;
							text.DrawArrow = true;
							text.Color = p.DownColor;
							text.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
						}
				}
				// Labels holds one entry per close, null where no crossing occurred.
				labels.Add(text);
			}
			this.TextLine.TextArray = labels;
		}

	}
}
