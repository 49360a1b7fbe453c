/*
 * Draws a single dashed horizontal reference line at 0 and computes no series of its own.
 */
namespace SelreVel.Studies
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Windows.Media;

    [DataContract]
	[Overlay(true)]
    public class Level : Study
    {
		public Level()
		{
            this.Lines.Add(new HorizontalLine(Studies.Properties.Resources.Level, 0, ThemeColor.Line1, DashStyles.Dash));
		}
		
		public override void Calculate(StudyCache cache)
		{
			// Only ensures the line has a list, keeping any existing data.
			if (this.Line.DataArray == null) { this.Line.DataArray = new List<double>(); }
		}
    }
}
