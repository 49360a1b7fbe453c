/*
 * Draws the cache's close series as one line with down coloring enabled: the constructor sets the
 * line's label and colors, and each Calculate call hands the close series to that line before the
 * shared display-color helper runs.
 */
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// Line Study Indicator
    /// </summary>
    [DataContract, Primitive(true)]
    public class LineStudy : Study
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LineStudy()
        {
            Lines.Add(new StudyLine(Resources.Close, 1f, ThemeColor.BabyBlue, PlotType.Line));
            Line.CurrentLabel = Resources.Last;
            Line.UseDownColor = true;
            // Down color starts equal to the main color, so both directions look alike until one
            // is changed.
            Line.DownColor = Line.Color;
        }

        /// <summary>
        /// Perform calculations.
        /// </summary>
        /// <param name="cache">StudyCache</param>
        public override void Calculate(StudyCache cache)
        {
            Line.DataArray = cache.CloseSeries;
            Function.SetDisplayColor(Line, true);
        }
    }
}
