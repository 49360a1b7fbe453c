/*
 * Represents one plotted output of a study. The persisted appearance lives in a StudyLineModel
 * exposed as DataModel, while the computed values sit in DataArray, which is not serialized.
 * Almost every appearance property forwards to the model, which is why those properties carry
 * IgnoreDataMember and only the model is written out. Clone leaves the original and the clone
 * sharing one model, whereas Copy gives the copy its own model; both still share the same data
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{

	[DataContract]
	public class StudyLine : DisplayItem
	{
		/// <summary>
		/// Holds all serializable appearance state; it is replaced wholesale by the DataModel
		/// setter or by Copy.
		/// </summary>
		private StudyLineModel model;
		private IList<double> data;
		private bool useDownColor;

		public StudyLine()
		{
			model = new StudyLineModel();
		}

        public StudyLine(string label, double width, ThemeColor color)
            : this(label, width, color, PlotType.Line)
        {
        }

        public StudyLine(string label, double width, ThemeColor color, PlotType plotType)
            : this(label, width, color, plotType, LineType.Normal, DashStyles.Solid, -1)
        {
        }

        public StudyLine(string label, double width, ThemeColor color, PlotType plotType, LineType lineType)
            : this(label, width, color, plotType, lineType, DashStyles.Solid, -1)
        {
        }

		public StudyLine(string label, double width, ThemeColor color, PlotType plotType, DashStyle dashStyle)
            : this(label, width, color, plotType, LineType.Normal, dashStyle, -1)
		{
        }

        public StudyLine(string label, double width, ThemeColor color, PlotType plotType, int stackIndex)
            : this(label, width, color, plotType, LineType.Normal, DashStyles.Solid, stackIndex)
        {
		}

        /// <summary>
        /// Every shorter constructor ends here and passes a stackIndex of -1 when none is given. A
        /// null label is rejected because the model's Label setter ignores null and would silently
        /// keep its empty default.
        /// </summary>
        public StudyLine(string label, double width, ThemeColor color, PlotType plotType, LineType lineType, DashStyle dashStyle, int stackIndex = -1)
		{
			if(label == null)
			{
				throw new ArgumentNullException("label");
			}

			model = new StudyLineModel();
			model.Label = label;
			model.Color = color;
			model.DashStyle = dashStyle;
			model.PlotType = plotType;
            model.LineType = lineType; 
			model.Width = width;
            model.StackIndex = stackIndex;
		}

		/// <summary>
		/// Adopts the given model without copying it, so changes made through this line show up in
		/// every other holder of that model.
		/// </summary>
		public StudyLine(StudyLineModel dataModel)
		{
			model = dataModel;
		}

		/// <summary>
		/// Shallow: the clone and the original share one StudyLineModel, so an appearance edit on
		/// either affects both.
		/// </summary>
		public virtual StudyLine Clone()
		{
			return (StudyLine)MemberwiseClone();
		}

		public virtual StudyLine Copy()
		{
			// MemberwiseClone also shares the data list; only the model is duplicated.
			StudyLine copy = (StudyLine)MemberwiseClone();
			copy.model = model.Copy();
			return copy;
		}

		[DataMember]
		[Browsable(false)]
		public StudyLineModel DataModel
		{
			get
			{
				return model;
			}
			set
			{
				model = value;
			}
		}

        public bool UseDownColor
        {
            get { return useDownColor; }
            set { useDownColor = value; }
        }

		[IgnoreDataMember]
		[Browsable(false)]
		public IList<double> DataArray
		{
			get
			{
				return data;
			}
			set
			{
				// Replacing the list empties the old one in place, so any other line still
				// referencing it, such as a clone, sees it cleared; assigning the same list again
				// leaves it untouched.
				if(data != null && data != value)
				{
					data.Clear();
				}

				data = value;
			}
		}

        [IgnoreDataMember]
        public string Label
        {
            get
            {
                return model.Label;
            }
            set
            {
                model.Label = value;
            }
        }

        [IgnoreDataMember]
        public string CurrentLabel
        {
            get
            {
                return model.CurrentLabel;
            }
            set
            {
                model.CurrentLabel = value;
            }
        }

        [IgnoreDataMember]
        [Browsable(false)]
        public string ParmString { get; set; }


		[IgnoreDataMember]
		[Browsable(false)]
		public ThemeColor Color
		{
			get
			{
				// A display colour set on the DisplayItem overrides the stored colour for reads
				// only; the setter below always writes the model, so the stored value survives the
				// override.
				if(UseDisplayColor)
				{
					return DisplayColor;
				}
				else
				{
					return model.Color;
				}
			}
			set
			{
				model.Color = value;
			}
		}

		[IgnoreDataMember]
		[Browsable(false)]
		public ThemeColor DownColor
		{
			get
			{
				return model.DownColor;
			}
			set
			{
				model.DownColor = value;
			}
		}

		[IgnoreDataMember]
		[Browsable(false)]
		public ThemeColor LightColor
		{
			get
			{
				return model.LightColor;
			}
			set
			{
				model.LightColor = value;
			}
		}

		[IgnoreDataMember]
		[Browsable(false)]
		public ThemeColor DownLightColor
		{
			get
			{
				return model.DownLightColor;
			}
			set
			{
				model.DownLightColor = value;
			}
		}

		[IgnoreDataMember]
		public ThemeColor LineColor
		{
			get
			{
				// Unlike Color, this ignores any display colour override and always reads the
				// stored model colour.
				return model.Color;
			}
			set
			{
				model.Color = value;
			}
		}

        [IgnoreDataMember]
        public List<StudyLineModel.AltColorType> AltColors
        {
            get
            {
                return model.AltColors;
            }
            set
            {
                model.AltColors = value;
            }
        }

		public void AddAltColor(StudyLineModel.AltColorType value)
		{
			model.AddAltColor(value);
		}


		[IgnoreDataMember]
		public DashStyle DashStyle
		{
			get
			{
				return model.DashStyle;
			}
			set
			{
				model.DashStyle = value;
			}
		}

		[IgnoreDataMember]
		public virtual PlotType PlotType
		{
			get
			{
				return model.PlotType;
			}
			set
			{
				model.PlotType = value;
			}
		}

        [IgnoreDataMember]
        public virtual LineType LineType
        {
            get
            {
                return model.LineType;
            }
            set
            {
                model.LineType = value;
            }
        }

		[IgnoreDataMember]
		public double Width
		{
			get
			{
				return model.Width;
			}
			set
			{
				model.Width = value;
			}
		}

        [IgnoreDataMember]
        public int StackIndex
        {
            get
            {
                return model.StackIndex;
            }
            set
            {
                model.StackIndex = value;
            }
        }

        /// <summary>
        /// These checks read the model's PlotType directly, so they bypass any override of the
        /// virtual PlotType property in a derived line.
        /// </summary>
        public bool IsBars
		{
			get
			{
				return model.PlotType == PlotType.Bars;
			}
		}

        public bool IsCandlesticks
		{
			get
			{
                return model.PlotType == PlotType.Candlesticks;
			}
		}

        public bool IsCloudLine
        {
            get
            {
                return model.PlotType == PlotType.CloudLine;
            }
        }

		public bool IsDots
		{
			get
			{
				return model.PlotType == PlotType.Dots;
			}
		}

		public bool IsHistogram
		{
			get
			{
				return model.PlotType == PlotType.Histogram;
			}
		}

		public bool IsLine
		{
			get
			{
				return model.PlotType == PlotType.Line;
			}
		}

		/// <summary>
		/// Every plot type except NotDrawn counts as visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return model.PlotType != PlotType.NotDrawn;
			}
		}

        public override string ToString()
        {
            // With the label "MA" this returns "MA " followed by the localized Line word; an empty
            // label yields just that word.
            if(!string.IsNullOrEmpty(model.Label))
            {
                return model.Label + " " + Resources.Line;
            }

            return Resources.Line;
        }
    }
}
