/*
 * Adds a leading Default choice to the scale converter that stands for a null scale: null converts
 * to the Default text, and the list of standard values starts with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    // Same as AspenScaleConverter but with an additional default option
    public class StudyScaleConverter : AspenScaleConverter
    {
        /// <summary>
        /// Read once when the type is first used, so it follows the resource culture in effect at
        /// that time.
        /// </summary>
        private static string Default = Resources.Default;

        private string[] list;

        public StudyScaleConverter()
        {
            TypeConverter.StandardValuesCollection underlyingScale = base.GetStandardValues(null);

            // Reserves one extra slot for Default, so base values A, B, C become Default, A, B, C.
            list = new string[underlyingScale.Count + 1];
            list[0] = Default;
            underlyingScale.CopyTo(list, 1);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if(destinationType == typeof(string) && value == null)
            {
                // A null scale is shown as the Default text instead of reaching the base
                // conversion.
                return Default;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            base.GetStandardValues(context);

            return new TypeConverter.StandardValuesCollection(list);
        }
    }
}
