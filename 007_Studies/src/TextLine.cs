/*
 * Defines a study line whose output is a list of text items rather than numbers, and which
 * defaults to label plotting. Its style properties only forward to the base line and are marked
 * non-browsable, so property grids do not show them. The text list is excluded from the data
 * contract, so it is not written out when the line is serialized.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    #region Types

	[DataContract] public class TextLine : StudyLine {

        #region Variables
        IList<StudyText> textArray;

        #endregion

        #region Constructors
		public TextLine()
        {
            PlotType = PlotType.Labels;
        }

		public TextLine(string name) :
			base(name, 1, ThemeColor.ForeColor, PlotType.Labels) { }

		public TextLine(
            string name, 
            double width, 
            ThemeColor color, 
            PlotType plotType) :
			base(name, width, color, plotType) { }

        #endregion

        #region Properties

		[IgnoreDataMember] [ Browsable(false) ] public IList<StudyText> TextArray {
			get { return textArray; }
			// Assigning a new list clears the old list's contents before replacing it, so any
			// caller still holding the old list will find it empty.
			set {
                if (textArray != null)
                    textArray.Clear();

				textArray = value;
			}
		}

		[ Browsable(false) ] public override LineType LineType {
			get { return base.LineType; }
			set { base.LineType = value; }
		}

		[ Browsable(false) ] public override PlotType PlotType {
			get { return base.PlotType; }
			set { base.PlotType = value; }
		}

		[ Browsable(false) ] [ IgnoreDataMember ] public DashStyle DashStyle {
			get { return base.DashStyle; }
			set { base.DashStyle = value; }
		}

		[ Browsable(false) ] [ IgnoreDataMember ] public ThemeColor LineColor {
			get { return Color; }
			set { Color = value; }
		}

		[ Browsable(false) ] [ IgnoreDataMember ] public double Width {
			get { return base.Width; }
			set { base.Width = value; }
		}

        #endregion
    }

    #endregion
}
