/*
 * Stores the appearance of one study line in a serializable, change-notifying form: label,
 * colours, dash pattern, width, plot type and line type. Setters raise PropertyChanged through the
 * Model base, most of them only when the value actually changes. The dash pattern is persisted as
 * the plain Dashes array and DashOffset rather than as the DashStyle object, and DashStyle is
 * rebuilt from them on demand. CurrentLabel holds an optional override of Label and is persisted
 * through DataLabel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    [DataContract]
    public class StudyLineModel : Model
    {
        public enum AltColorType : int
        {
            COLOR_UP = 0,
            COLOR_DOWN = 1,
            COLOR_LIGHT_UP = 2,
            COLOR_LIGHT_DOWN = 3
        }

        private string label = string.Empty;
        /// <summary>
        /// Null means no override, in which case CurrentLabel reads as Label.
        /// </summary>
        private string currentLabel = null;
        private ThemeColor color = ThemeColor.Green;
        private ThemeColor downColor = ThemeColor.Red;
        private ThemeColor lightColor = ThemeColor.None;
        private ThemeColor downLightColor = ThemeColor.None;
        private double[] dashes;
        private double dashOffset;
        private double width = 1.0;
        private DashStyle dashStyle = DashStyles.Solid;
        private PlotType plotType = PlotType.Line;
        private LineType lineType;
        /// <summary>
        /// Uses the same -1 that StudyLine's constructors pass when no stack index is given.
        /// </summary>
        private int stackIndex = -1;
        private List<AltColorType> altColors;

        public StudyLineModel() { }

        public StudyLineModel Copy()
        {
            // MemberwiseClone leaves the copy sharing the DashStyle object and the dashes array
            // with this model; only the labels and the alt colour list get fresh instances.
            StudyLineModel copy = (StudyLineModel)MemberwiseClone();

            if(label != null)
            {
                copy.label = String.Copy(label);
            }

            if(currentLabel != null)
            {
                copy.currentLabel = String.Copy(currentLabel);
            }

            if(altColors != null)
            {
                copy.altColors = new List<AltColorType>(altColors);
            }
            return copy;
        }

        [DataMember]
        public string Label
        {
            get { return label; }
            set
            {
                // Null is ignored, so this setter never makes the label null; an equal value still
                // raises the change notification.
                if (value != null)
                {
                    label = value;
                    RaisePropertyChanged("Label");
                }
            }
        }

        /// <summary>
        /// This property has no DataMember, so the alt colours are not serialized with the rest of
        /// the model.
        /// </summary>
        public List<AltColorType> AltColors
        {
            get { return altColors; }
            set
            {
                altColors = value;
            }
        }

        public void AddAltColor(AltColorType value)
        {
            // The list is created on the first add, so models without alternate colours keep a
            // null list.
            if(altColors == null)
            {
                altColors = new List<AltColorType>();
            }

            altColors.Add(value);
        }

        [IgnoreDataMember]
        public string CurrentLabel
        {
            get
            {
                if(currentLabel == null)
                {
                    return label;
                }

                return currentLabel;
            }
            set
            {
                // Clearing the override or setting it equal to the label stores null, which
                // removes the override. With Label "RSI", setting "RSI" or "" makes CurrentLabel
                // read "RSI" again, while "RSI 14" is kept.
                if(currentLabel != value)
                {
                    if( !String.IsNullOrEmpty(value) && !label.Equals(value) )
                    {
                        currentLabel = value;
                    }
                    else
                    {
                        currentLabel = null;
                    }

                    RaisePropertyChanged("CurrentLabel");
                }
            }
        }

        /// <summary>
        /// Exposes only the raw override for serialization. Order 1 places it after the unordered
        /// members such as Label, so on load the CurrentLabel setter compares against the restored
        /// label.
        /// </summary>
        [DataMember(Order=1)]
        [Browsable(false)]
        public string DataLabel
        {
            get
            {
                return currentLabel;
            }
            set
            {
                CurrentLabel = value;
            }
        }

        [DataMember]
        public ThemeColor Color 
        {
            get { return color; }  
            set
            {
                if(color != value)
                {
                    color = value;
                    RaisePropertyChanged("Color");
                }
            }
        }

        [DataMember]
        public ThemeColor DownColor
        { 
            get { return downColor; } 
            set
            {
                if(downColor != value)
                {
                    downColor = value;
                    RaisePropertyChanged("DownColor");
                }
            }
        }

        [DataMember]
        public ThemeColor LightColor 
        { 
            get { return lightColor; }
            set
            {
                if(lightColor != value)
                {
                    lightColor = value;
                    RaisePropertyChanged("LightColor");
                }
            }
        }

        [DataMember]
        public ThemeColor DownLightColor 
        { 
            get { return downLightColor; } 
            set
            {
                if(downLightColor != value)
                {
                    downLightColor = value;
                    RaisePropertyChanged("DownLightColor");
                }
            }
        }

        /// <summary>
        /// Not serialized. The data contract serializer skips field initializers, so after a load
        /// this field is null and the getter rebuilds the style from the persisted offset and
        /// dashes.
        /// </summary>
        [IgnoreDataMember]
        public DashStyle DashStyle 
        { 
            get 
            {
                if(dashStyle == null)
                {
                    dashStyle = new DashStyle();
                    dashStyle.Offset = dashOffset;
                    SetDashes();
                }

                return dashStyle; 
            } 
            set
            {
                // Null and the same instance are ignored; otherwise the dash list and offset are
                // copied into the serializable fields so they persist with the model.
                if(dashStyle != value && value != null)
                {
                    dashStyle = value;
                    dashes = new double[dashStyle.Dashes.Count];
                    dashStyle.Dashes.CopyTo(dashes, 0);
                    dashOffset = dashStyle.Offset;
                    RaisePropertyChanged("DashStyle");
                }
            } 
        }

        private void SetDashes()
        {
            // A fresh list is built each time, so later edits to the array reach the style only
            // when Dashes is assigned again.
            if(dashStyle != null && dashes != null)
            {
                dashStyle.Dashes = new List<double>(dashes);
                RaisePropertyChanged("DashStyle");
            }
        }

        [DataMember]
        public double[] Dashes
        {
            get
            {
                return dashes;
            }
            // Deserialization assigns the array here. It reaches the style at once only if a style
            // already exists; otherwise the DashStyle getter applies it later.
            set
            {
                dashes = value;
                SetDashes();
            }
        }

        [DataMember]
        public double DashOffset
        {
            get
            {
                return dashOffset;
            }
            set
            {
                dashOffset = value;

                // The offset is always stored, but a notification is raised only when an existing
                // style actually changes.
                if(dashStyle != null && dashStyle.Offset != value) 
                {
                    dashStyle.Offset = value;
                    RaisePropertyChanged("DashStyle");
                }
            }
        }

        [DataMember]
        public virtual PlotType PlotType
        {
            get
            { 
                return plotType; 
            }
            set
            {
                if(plotType != value)
                {
                    plotType = value;
                    RaisePropertyChanged("PlotType");
                }
            } 
        }

        [DataMember]
        public virtual LineType LineType
        {
            get
            {
                return lineType;
            }
            set
            {
                if(lineType != value)
                {
                    lineType = value;
                    RaisePropertyChanged("LineType");
                }
            } 
        }

        [DataMember]
        public double Width 
        { 
            get { return width; } 
            set
            {
                if(width != value)
                {
                    width = value;
                    RaisePropertyChanged("Width");
                }
            } 
        }

        /// <summary>
        /// This property has no DataMember and raises no change notification, so the stack index is
        /// neither persisted nor observed.
        /// </summary>
        public int StackIndex
        {
            get
            {
                return stackIndex;
            }
            set
            {
                stackIndex = value;
            }
        }

        public bool IsDots
        {
            get
            {
                return plotType == PlotType.Dots;
            }
        }

        public bool IsHistogram
        {
            get
            {
                return plotType == PlotType.Histogram;
            }
        }

        public bool IsLine
        {
            get
            {
                return plotType == PlotType.Line;
            }
        }

        public bool IsVisible
        {
            get
            {
                return plotType != PlotType.NotDrawn;
            }
        }
    }
}
