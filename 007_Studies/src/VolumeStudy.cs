/*
 * Shows raw volume as an integer-scaled histogram. Calculate puts the cache's volume series on the
 * line with no arithmetic and then sets its display colors.
 */
using SelreVel.Windows.Media;
using SelreVel.Core.API.Price;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Volume Study
	/// </summary>
	[DataContract]
	public class VolumeStudy : Study
	{
		public VolumeStudy():base()
		{
			DefaultScale = AspenScale.AspenScaleInteger;
			Lines.Add(new StudyLine(Studies.Properties.Resources.Vol, 1, ThemeColor.Accent4, PlotType.Histogram));
			// Down colors
			Lines[0].UseDownColor = true;
			// BaseHigh replaces the Accent4 given when the line was created.
			Lines[0].Color = ThemeColor.BaseHigh;
			Lines[0].DownColor = ThemeColor.AlternateAccent4;
		}

		public override void Calculate(StudyCache cache)
		{
			Line.DataArray = cache.VolumeSeries;
			Function.SetDisplayColor(Line, false, 0);
		}
	}
}
