/*
 * Holds per-study display settings, chiefly the price scale, where an unset Scale follows
 * DefaultScale.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelreVel.ComponentModel;
using SelreVel.Core.API.Price;

namespace SelreVel.Studies
{
	[DataContract]
	[LocalizationResourceType(typeof(Study))]
	public class StudyProperties
	{
		private AspenScale defaultScale;
		private AspenScale scale;
        private bool autoColor = true;

		[Browsable(false)]
		[DataMember]
		public virtual AspenScale DefaultScale
		{
			get
			{
				return defaultScale;
			}
			set
			{
				defaultScale = value;
			}
		}

		[Browsable(true)]
		[DataMember(Order=1)]
		public virtual AspenScale Scale
		{
			// A null scale means "follow the default", so a later change to DefaultScale carries
			// through.
			get
			{
				return scale ?? defaultScale;
			}
			set
			{
				// Choosing the default again resets the field to null instead of pinning that
				// value. Order 1 makes DefaultScale load first, so this comparison sees the
				// restored default.
				if(value == null || value.Equals(defaultScale))
				{
					scale = null;
				}
				else
				{
					scale = value;
				}
			}
		}

        public virtual bool AutoColor
        {
            get { return autoColor; }
            set { autoColor = value; }
        }

		/// <summary>
		/// AutoColor is not serialized, and field initializers do not run during data contract
		/// deserialization, so this restores its true default.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			autoColor = true;
		}
		
		public virtual StudyProperties Clone()
		{
			return (StudyProperties)MemberwiseClone();
		}
	}
}
