/*
 * Extends the bar study with one extra line that holds the cache's TicSeries. That line is
 * refreshed after the base calculation runs.
 */
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies {
	[DataContract]
    
	[Primitive(true)] public class TicStudy : BarStudy {

        #region Constructors

		public TicStudy() {
            Lines.Add(new TicLine(Studies.Properties.Resources.Tic, 1, ThemeColor.ForeColor, PlotType.NotDrawn));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Index 4 is where the constructor's line lands only if the base study has already added
        /// four lines. Otherwise the cast fails.
        /// </summary>
        public TicLine TicLine { get { return (TicLine)Lines[4]; } }
        #endregion

        #region Script Methods

        public override void Calculate(StudyCache cache)
        {
            base.Calculate(cache);
            TicLine.TicArray = cache.TicSeries;
        }
        #endregion
    }
}
