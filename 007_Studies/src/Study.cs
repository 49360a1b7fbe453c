/*
 * Defines the abstract base for chart studies and two data-contract shapes for their parameters
 * and lines. A study takes its display name and its overlay and primitive flags from attributes on
 * its runtime type, reads them on first use and caches them. Scale, DefaultScale and AutoColor are
 * stored in Properties, and Output is the data array of the first line. Subclasses implement
 * Calculate and fetch input through GetDataSeries, which applies the study's shift. The static
 * type lists feed the serializer's known types, and Dispose clears lines and recursively disposes
 * sub-studies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;

using SelreVel.ComponentModel;
using SelreVel.Core.API.Price;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
    /// <summary>
    /// The serializer calls the static method named in KnownType, so any StudyParameters subclass
    /// in this assembly can be deserialized into Parameters.
    /// </summary>
    [DataContract]
    [KnownType("GetStudyParameterTypes")]
    [TypeConverter(typeof(LocalizableTypeConverter))]
    [LocalizationResourceType(typeof(Study))]
    public abstract class Study : DisplayItem, IDisposable
    {
        /// <summary>
        /// Null means the name is not resolved yet; the Name getter fills it in and caches it.
        /// </summary>
        private string name;
        private string description;
        private StudyParameters parms;
        private int shift;
        /// <summary>
        /// Null means the attribute has not been read yet; a value, once set, is never looked up
        /// again.
        /// </summary>
        private bool? isOverlay;
        private bool? isPrimitive;

        private bool _isSubStudy = false;
        private bool _isSubPanel = false;
        private Study _parentStudy = null;
        /// <summary>
        /// Stays null until assigned; Copy and Dispose both check for null before walking it.
        /// </summary>
        private List<Study> _lstSubStudy = null;

        private bool _isExpertAdv = false;
        private List<StudyText> _lstBackTesting = null;

        private double _triggerPrice = double.NaN;
        private string _triggerTrend = "";

        /// <summary>
        /// Both lists are built together by EnumerateTypes on the first request for either one.
        /// </summary>
        private static List<Type> studyTypes;
        private static List<Type> parmTypes;

        public Study() { }

        [Browsable(false)]
        [IgnoreDataMember]
        public virtual string Name
        {
            get
            {
                if (name == null)
                {
                    // Lookup order is StudyNameAttribute (inherited ones count), then a resource
                    // string keyed by the runtime type name, then the bare type name. For example,
                    // a subclass Foo with neither an attribute nor a resource entry is named
                    // "Foo".
                    object[] attrs = GetType().GetCustomAttributes(typeof(StudyNameAttribute), true);
                    if (attrs.Length > 0)
                    {
                        name = ((StudyNameAttribute)attrs[0]).DisplayName;
                    }
                    else
                    {
                        string id = this.GetType().Name;
                        name = SelreVel.Studies.Properties.Resources.ResourceManager.GetString(id);
                        if (name == null)
                        {
                            name = id;
                        }
                    }
                }
                return name;
            }
            // Setting null makes the next get resolve the name again from the attribute or
            // resources.
            protected set
            {
                name = value;
            }
        }

        [Browsable(false)]
        [IgnoreDataMember]
        public virtual string Description
        {
            get
            {
                return description;
            }
            protected set
            {
                description = value;
            }
        }

        [DataMember]
        [Browsable(true)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public virtual StudyParameters Parameters
        {
            get
            {
                return parms;
            }
            set
            {
                parms = value;
            }
        }

        /// <summary>
        /// Scale, DefaultScale and AutoColor dereference this object without a null check, so it
        /// must be non-null whenever they are used.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public virtual StudyProperties Properties
        {
            get { return props; }
            set { props = value; }
        }

        [Browsable(false)]
        public virtual int BarPitch
        {
            // Fixed at 4 unless a subclass overrides it.
            get { return 4; }
        }

        [Browsable(false)]
        public virtual int Delay
        {
            // Delay and Ahead come from the parameters and fall back to zero when no parameters
            // are set.
            get { return (parms == null ? 0 : parms.Delay); }
        }

        [Browsable(false)]
        public virtual int Ahead
        {
            get { return (parms == null ? 0 : parms.Ahead); }
        }

        /// <summary>
        /// GetDataSeries offsets every input series by this value, and the three-argument overload
        /// overwrites it.
        /// </summary>
        [Browsable(false)]
        public virtual int Shift
        {
            get
            {
                return shift;
            }
            set
            {
                shift = value;
            }
        }

        [Browsable(true)]
        [IgnoreDataMember]
        [TypeConverter(typeof(StudyScaleConverter))]
        public virtual AspenScale Scale
        {
            get
            {
                return props.Scale;
            }
            set
            {
                props.Scale = value;
            }
        }

        [Browsable(false)]
        [IgnoreDataMember]
        public virtual AspenScale DefaultScale
        {
            get
            {
                return props.DefaultScale;
            }
            set
            {
                props.DefaultScale = value;
            }
        }

        [IgnoreDataMember]
        public virtual bool AutoColor
        {
            get
            {
                return (props.AutoColor);
            }
            set
            {
                props.AutoColor = value;
            }
        }

        /// <summary>
        /// Read from PrimitiveAttribute on first access and false when the attribute is absent;
        /// unlike IsOverlay it cannot be overridden by a setter.
        /// </summary>
        [Browsable(false)]
        public bool IsPrimitive
        {
            get
            {
                if (!isPrimitive.HasValue)
                {
                    object[] attrs = GetType().GetCustomAttributes(typeof(PrimitiveAttribute), true);
                    if (attrs.Length > 0)
                    {
                        isPrimitive = ((PrimitiveAttribute)attrs[0]).IsPrimitive;
                    }
                    else
                    {
                        isPrimitive = false;
                    }
                }
                return isPrimitive.Value;
            }
        }

        [Browsable(false)]
        public bool IsOverlay
        {
            get
            {
                if (!isOverlay.HasValue)
                {
                    object[] attrs = GetType().GetCustomAttributes(typeof(OverlayAttribute), true);
                    if (attrs.Length > 0)
                    {
                        isOverlay = ((OverlayAttribute)attrs[0]).IsOverlay;
                    }
                    else
                    {
                        isOverlay = false;
                    }
                }
                return isOverlay.Value;
            }
            // Because the getter reads the attribute only while the field is null, a value set
            // here takes precedence over OverlayAttribute.
            protected set
            {
                isOverlay = value;
            }
        }

        [Browsable(false)]
        public bool IsSubStudy
        {
            get { return _isSubStudy; }
            set { _isSubStudy = value; }
        }

        [Browsable(false)]
        public bool IsSubPanel
        {
            get { return _isSubPanel; }
            set { _isSubPanel = value; }
        }

        [Browsable(false)]
        public Study ParentStudy
        {
            get { return _parentStudy; }
            set { _parentStudy = value; }
        }

        /// <summary>
        /// Copy replaces this list with recursive copies of each entry, and Dispose disposes each
        /// entry.
        /// </summary>
        [Browsable(false)]
        public List<Study> ListSubStudy
        {
            get { return _lstSubStudy; }
            set { _lstSubStudy = value; }
        }

        #region <Backtesting>

        /// <summary>
        /// Only this backtesting flag is a DataMember; TriggerPrice and TriggerTrend are not
        /// serialized.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public virtual bool IsExpertAdvisor
        {
            get { return _isExpertAdv; }
            set { _isExpertAdv = value; }
        }

        [Browsable(false)]
        public double TriggerPrice
        {
            get { return _triggerPrice; }
            set { _triggerPrice = value; }
        }

        [Browsable(false)]
        public string TriggerTrend
        {
            get { return _triggerTrend; }
            set { _triggerTrend = value; }
        }

        #endregion

        /// <summary>
        /// The data contract serializer builds objects without running field initializers, and
        /// Dispose sets this to null, so the Lines getter recreates it when missing.
        /// </summary>
        private StudyLineCollection lines = new StudyLineCollection();

        [DataMember]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public virtual StudyLineCollection Lines
        {
            get
            {
                if (lines == null)
                {
                    lines = new StudyLineCollection();
                }
                return lines;
            }
            set
            {
                // A null value is ignored, so the property never hands out null.
                if (value != null)
                {
                    lines = value;
                }
            }
        }
        [Browsable(false)]
        public virtual StudyLine Line
        {
            get
            {
                // The first line is taken to be the study's main line.
                if (lines.Count > 0)
                {
                    return lines[0];
                }
                return null;
            }
        }
        private StudyProperties props = new StudyProperties();

        /// <summary>
        /// The getter returns null when there are no lines; the setter needs at least one line to
        /// exist.
        /// </summary>
        [Browsable(false)]
        public virtual IList<double> Output
        {
            get
            {
                StudyLine line = Line;
                return line != null ? line.DataArray : null;
            }
            set
            {
                Line.DataArray = value;
            }
        }

        [Browsable(false)]
        [IgnoreDataMember]
        public override ThemeColor DisplayColor
        {
            set
            {
                // Each line gets the color before the base item does, so the lines and the study
                // show the same color.
                foreach (StudyLine line in lines)
                {
                    line.DisplayColor = value;
                }
                base.DisplayColor = value;
            }
        }

        [Browsable(false)]
        [IgnoreDataMember]
        public override bool UseDisplayColor
        {
            set
            {
                foreach (StudyLine line in lines)
                {
                    line.UseDisplayColor = value;
                }
                base.UseDisplayColor = value;
            }
        }

        /// <summary>
        /// Walks back from index to the nearest value that is not NaN and looks at no more than
        /// eight entries. For index 10 it checks entries 10 down to 3; if all of them are NaN it
        /// returns NaN. The loop stops before entry 0, so index 0 returns NaN without reading the
        /// data, and index must be less than Data.Count.
        /// </summary>
        public double GetPrevData(IList<double> Data, int index)
        {
            if (index >= 0 && Data != null && Data.Count > 0)
            {
                int I = index;
                while (I > 0)
                {
                    if (!double.IsNaN(Data[I]))
                        return Data[I];
                    I--;
                    if (index - 7 > I)
                        break;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// MemberwiseClone shares parms, props and the sub-study list with the original; only the
        /// line collection is duplicated.
        /// </summary>
        public virtual Study Clone()
        {
            Study clone = (Study)MemberwiseClone();
            clone.lines = lines.Clone();
            return clone;
        }

        /// <summary>
        /// Unlike Clone, this also copies each sub-study recursively and clones the parameters
        /// (null stays null) and the properties, so editing the copy leaves the original unchanged.
        /// </summary>
        public virtual Study Copy()
        {
            Study copy = (Study)MemberwiseClone();
            copy.lines = lines.Copy();
            if (ListSubStudy != null)
            {
                copy.ListSubStudy = new List<Study>();
                foreach (Study study in ListSubStudy)
                {
                    copy.ListSubStudy.Add(study.Copy());
                }
            }
            copy.parms = parms != null ? parms.Clone() : null;
            copy.props = props.Clone();
            return copy;
        }

        /// <summary>
        /// Subclasses compute their lines from the input series held in the cache.
        /// </summary>
        public abstract void Calculate(StudyCache cache);

        /// <summary>
        /// Returns null when the cache is null; a non-zero shift replaces the series with a shifted
        /// one built by Function.ShiftArray.
        /// </summary>
        protected IList<double> GetDataSeries(StudyCache cache, DataSeries descriptor)
        {
            IList<double> result = null;
            if (cache != null)
            {
                result = cache.GetDataSeries(this, descriptor);
                if (shift != 0 && result != null)
                {
                    result = Function.ShiftArray(result, shift);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets a data series and shifts it by an offset.
        /// </summary>
        /// <param name="cache">The StudyCache containing the required data.</param>
        /// <param name="descriptor">The descriptor of the data required</param>
        /// <param name="shift">The shift to apply</param>
        /// <returns>The shifted data series</returns>
        protected IList<double> GetDataSeries(StudyCache cache, DataSeries descriptor, int shift)
        {
            // Storing the shift in the field makes it persist, so later calls to the two-argument
            // overload and the Shift property see it too.
            this.shift = shift;
            return GetDataSeries(cache, descriptor);
        }

        public override string ToString()
        {
            if (Name != null)
            {
                string parmString = null;
                if (parms != null)
                {
                    parmString = parms.ToString();
                }
                // Produces "Name (parameters)" when the parameters give non-empty text, and
                // otherwise just the name.
                if (!String.IsNullOrEmpty(parmString))
                {
                    return Name + " (" + parmString + ")";
                }
                return Name;
            }
            return base.ToString();
        }

        /// <summary>
        /// Returns count NaN entries, and an empty list for zero; a negative count throws from the
        /// List constructor, because the capacity cannot be negative.
        /// </summary>
        protected virtual List<double> CreateDefaultArray(int count)
        {
            List<double> list = new List<double>(count);
            while (count-- > 0)
            {
                list.Add(double.NaN);
            }
            return list;
        }

        public static Type[] GetStudyTypes()
        {
            if (studyTypes == null)
            {
                EnumerateTypes();
            }
            // ToArray returns a new array on each call, so callers cannot change the cached list.
            return studyTypes.ToArray();
        }

        public static Type[] GetStudyParameterTypes()
        {
            if (parmTypes == null)
            {
                EnumerateTypes();
            }
            return parmTypes.ToArray();
        }

        /// <summary>
        /// Scans only the assembly that contains Study. IsAssignableFrom is also true for the base
        /// type itself, so Study is included in the study list.
        /// </summary>
        private static void EnumerateTypes()
        {
            studyTypes = new List<Type>();
            parmTypes = new List<Type>();

            Type studyBaseType = typeof(Study);
            Type parametersBaseType = typeof(StudyParameters);
            Type[] assemblyTypes = studyBaseType.Assembly.GetTypes();
            foreach (Type type in assemblyTypes)
            {
                if (studyBaseType.IsAssignableFrom(type))
                {
                    studyTypes.Add(type);
                    // A type that matches Study is not checked against StudyParameters.
                    continue;
                }
                if (parametersBaseType.IsAssignableFrom(type))
                {
                    parmTypes.Add(type);
                    continue;
                }
            }
        }

        public virtual void Dispose()
        {
            // Lines are cleared and dropped only when the collection is non-empty; after that the
            // Lines getter supplies a fresh empty collection.
            if (lines != null && lines.Count > 0)
            {
                lines.Clear();
                lines = null;
            }
            if (_lstSubStudy != null && _lstSubStudy.Count > 0)
            {
                // Each sub-study runs its own Dispose, so the whole tree of sub-studies is
                // released.
                foreach (Study subStudy in _lstSubStudy)
                {
                    subStudy.Dispose();    
                }
                _lstSubStudy.Clear();
                _lstSubStudy = null;
            }
            if (_lstBackTesting != null && _lstBackTesting.Count > 0)
            {
                _lstBackTesting.Clear();
                _lstBackTesting = null;
            }
        }
    }

    /// <summary>
    /// A plain serializable shape that holds only a study's parameters and lines.
    /// </summary>
    [DataContract]
    public class StudyDataModel
    {
        private StudyParameters parms;
        [DataMember]
        public StudyParameters Parameters
        {
            get { return parms; }
            set { parms = value; }
        }

        private Collection<StudyLine> lines;
        [DataMember]
        public Collection<StudyLine> Lines
        {
            get { return lines; }
            set { lines = value; }
        }
    }

    /// <summary>
    /// Listing HorizontalLine as a known type lets that StudyLine subtype be deserialized as an
    /// element of this collection.
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(HorizontalLine))]
    public class StudyLineDataModelCollection : Collection<StudyLine>
    {
    }
}
