using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	/// <summary>
	/// Defines a StudyLine object that represents a direction bars study
	/// Contains an array that determines the bars to draw as well as color information for coloring each bar.
	/// </summary>
	[DataContract]
	public class DirectionLine : StudyLine
	{
		/// <summary>
		/// Not serialized, because the property is marked IgnoreDataMember. After deserialization
		/// it stays unset until assigned again.
		/// </summary>
		IList<DirectionField> dirArray;

		/// <summary>
		/// Default constructor
		/// </summary>
		public DirectionLine()
		{
			// Only this constructor forces PointAndFigure. The other constructor keeps the
			// plotType it is given.
			this.PlotType = PlotType.PointAndFigure;
		}

		/// <summary>
		/// Constructor that initializes the <see cref="DirectionLine"/> properties.
		/// </summary>
		public DirectionLine(string name, double width, ThemeColor color, PlotType plotType)
			: base(name, width, color, plotType)
		{
		}

		/// <summary>
		/// Gets or Sets the direction field array to use when rendering the DirectionLine
		/// </summary>
		[IgnoreDataMember]
		public IList<DirectionField> DirectionArray
		{
			get { return dirArray; }
			set { dirArray = value; }
		}
	}
}
