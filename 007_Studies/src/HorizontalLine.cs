/*
 * A fixed-level study line whose value lives in a HorizontalLineModel that raises change
 * notifications; plot type and line type are hidden from the property grid and left out of
 * serialization.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;
using SelreVel.Utilities;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class HorizontalLine
		: StudyLine
	{
		private HorizontalLineModel model;
        public HorizontalLine(string name, double value, ThemeColor color, DashStyle dashStyle) : base(name, 1, color, PlotType.Line, dashStyle)
        {
            Model.Value = value;
        }
        /// <summary>
        /// Created on first use so Value works even after data-contract deserialization, which
        /// skips constructors and field initializers.
        /// </summary>
        public HorizontalLineModel Model
		{
			get
			{
				if (model == null)
				{
					model = new HorizontalLineModel();
				}
				return model;
			}
		}

		[DataMember]
		public double Value
		{
			get
			{
				return Model.Value;
			}
			set
			{
				Model.Value = value;
			}
		}
	    [Browsable(false), IgnoreDataMember]
		public override PlotType PlotType
		{
			get
			{
				return base.PlotType;
			}
			set
			{
				base.PlotType = value;
			}
		}

	    [Browsable(false), IgnoreDataMember]
		public override LineType LineType
		{
			get
			{
				return base.LineType;
			}
			set
			{
				base.LineType = value;
			}
		}
	}
}
