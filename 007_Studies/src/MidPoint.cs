/*
 * Plots the midpoint of each bar by averaging the high and low series with
 * Average.CalculateAverage, and is marked as a price overlay.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;
using SelreVel.Logging;

namespace SelreVel.Studies
{
    [DataContract]
    [OverlayAttribute(true)]
    public class MidPoint : Study
    {
        #region Constructor
        public MidPoint()
        {
            Lines.Add(new StudyLine(Studies.Properties.Resources.MidPoint, 1, ThemeColor.Dark4, PlotType.Line));
        }
        #endregion

        #region Method
        public override void Calculate(StudyCache cache)
        {
            Line.DataArray = Average.CalculateAverage(new IList<double>[] { cache.HighSeries, cache.LowSeries });
        }
        #endregion
    }
}
