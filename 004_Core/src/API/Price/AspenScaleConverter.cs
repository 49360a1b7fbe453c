/*
 * Turns scales into decimal patterns and back so that a property grid can show them as a closed
 * drop-down. Format writes "0" for no decimals and otherwise "0." plus one zero per digit. Parse
 * accepts only those exact shapes, with up to MAX_DIGITS zeros, and returns null for anything
 * else. ConvertTo and ConvertFrom send strings through these two methods. GetStandardValues lists
 * the patterns for 0 to MAX_DIGITS digits, and the exclusive flag makes them the only choices.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SelreVel.Core.API.Util;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// Shows a scale in a property grid as a price pattern of its decimals ("0", "0.0", "0.00" ...) and reads it
    /// back; a text that names no scale reads as no scale (null).
    /// </summary>
    public class AspenScaleConverter : TypeConverter
    {
        /// <summary>
        /// The most decimals a pattern may have. Parse rejects longer patterns, and
        /// GetStandardValues lists one more entry than this so that the integer scale is included.
        /// </summary>
        private const int MAX_DIGITS = 8;

        public static string Format(AspenScale scale)
        {
            if (scale == null)
                return "";
            // For example, 3 digits gives "0.000".
            return scale.NumDigits == 0 ? "0" : "0." + new string('0', scale.NumDigits);
        }

        public static AspenScale Parse(string text)
        {
            if (text == null)
                return null;
            // Surrounding blanks are ignored, so " 0.00 " reads the same as "0.00".
            text = text.Trim();
            if (text == "0")
                return AspenScale.AspenScaleInteger;
            // The text needs "0." and at least one digit after the point, so "0." alone gives
            // null, and so does "0." followed by nine zeros.
            if (text.Length < 3 || !text.StartsWith("0.", StringComparison.Ordinal) || text.Length - 2 > MAX_DIGITS)
                return null;
            for (int i = 2; i < text.Length; i++)
                if (text[i] != '0')
                    return null;
            // The number of zeros after "0." becomes the scale factor, so "0.00" gives factor 2.
            return AspenScale.scaleFactory((InstEnums.ScaleFactors)(text.Length - 2));
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return Parse((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return Format(value as AspenScale);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>The patterns of all the scales, from no decimals to eight.</summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string[] values = new string[MAX_DIGITS + 1];
            for (int i = 0; i <= MAX_DIGITS; i++)
                values[i] = Format(AspenScale.scaleFactory((InstEnums.ScaleFactors)i));
            return new StandardValuesCollection(values);
        }
    }
}
