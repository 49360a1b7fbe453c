using System;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// The value of one instrument field, of one of the field types. A field may be a gap (no value).
    /// </summary>
    public abstract class BaseFieldUpdate : IComparable
    {
        public enum FieldType
        {
            ASPEN_PRICE, BATE, BOOLEAN, DIRECTION, DOUBLE, FIELD_QUOTE, FULLTICK, INSTRUMENT_TYPE, INT, LONG,
            MULTIPRICE, SCALE, SPLIT_INFO, STATE, STRING, TEXT, TICK, TIME,
            /// <summary>The kinds of a chart's study lines: a plain line, a horizontal one.</summary>
            Default = DOUBLE, Horizontal = TIME + 1
        }

        private readonly FieldType fieldType;

        protected BaseFieldUpdate(FieldType fieldType)
        {
            this.fieldType = fieldType;
        }

        public FieldType Type
        {
            get { return fieldType; }
        }

        public abstract bool IsGap { get; }

        /// <summary>The value as a plain object (string, number, date) for display and export.</summary>
        public abstract Object ToPrimitiveObject();

        /// <summary>Gaps first; fields of other types by their type.</summary>
        public virtual int CompareTo(object o)
        {
            BaseFieldUpdate other = o as BaseFieldUpdate;
            if (other == null)
                return 1;
            if (IsGap && !other.IsGap)
                return -1;
            if (!IsGap && other.IsGap)
                return 1;
            return fieldType.CompareTo(other.fieldType);
        }
    }
}
