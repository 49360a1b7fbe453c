/*
 * Defines a study line that carries a list of price records instead of plain doubles, and defaults
 * to the Tic plot type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class TicLine : StudyLine
    {
        #region Variables
        IList<MultiPrice> ticArray;

        #endregion

        #region Constructors

        public TicLine()
        {
            PlotType = PlotType.Tic;
        }

        public TicLine(
            string name,
            double width,
            ThemeColor color,
            PlotType plotType) :
            base(name, width, color, plotType)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Excluded from serialization. The setter stores the given reference as it is, so the line
        /// shares that list with whoever assigned it.
        /// </summary>
        [IgnoreDataMember]
        public IList<MultiPrice> TicArray
        {
            get
            {
                return ticArray;
            }
            set
            {
                ticArray = value;
            }
        }

        #endregion
    }
}
