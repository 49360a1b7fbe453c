/*
 * Plots the cache's open-interest series unchanged as one line with up/down colouring, navy and
 * red.
 */
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class OpenInterestStudy : Study
	{
		public OpenInterestStudy()
		{
			DefaultScale = AspenScale.AspenScaleInteger;
			Name = Studies.Properties.Resources.ValueOpenInterest;
			Lines.Add(new StudyLine(Studies.Properties.Resources.ValueOpenInt, 1, ThemeColor.ApenDarkRed, PlotType.Line));
			Lines[0].UseDownColor = true;
			Lines[0].Color = ThemeColor.Navy;
			Lines[0].DownColor = ThemeColor.Red;
		}

		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = cache.OpenInterestSeries;
			Function.SetDisplayColor(Line, false);
		}
		/// <summary>
		/// The getter always returns the localized resource, whatever was assigned to Name.
		/// </summary>
		public override string Name
		{
			get
			{
				return Studies.Properties.Resources.ValueOpenInterest;
			}
		}
	}
}
