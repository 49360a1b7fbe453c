/*
 * Wraps a DateTime as a time-typed field update, holding either a calendar date or a minute-of-day
 * time converted to UTC. TimeFieldFactory builds fields from a minute count and a date, returning
 * the shared Gap instance when the input cannot form a time. Any field whose time is
 * DateTime.MinValue counts as a gap: it sorts before real times and formats as empty text.
 * Equality and hashing look only at the stored time.
 */
using System;
using SelreVel.Core.API.TimeServices;
using System.Globalization;

namespace SelreVel.Core.API.Price {
	public sealed class TimeField : BaseFieldUpdate {

		private DateTime time;
		private bool isDateField;
		private bool isTZAdjustField = true;
		/// <summary>
		/// int.MinValue marks that no minute-of-day was given, so ToPrimitiveObject adds no minus
		/// sign for it.
		/// </summary>
		private int tod = int.MinValue;

		public TimeField (DateTime time, bool isDateField):base (FieldType.TIME) {
			this.time = time;
			this.isDateField = isDateField;
			// Date fields are never timezone-adjusted, while time-of-day fields are by default.
			isTZAdjustField = !isDateField;
		}
		
		TimeField ():base (FieldType.TIME) {
			this.time = DateTime.MinValue;
		}

		TimeField (int tod, bool isTZAdjust, DateTime curDate) : this (curDate, false) {
			this.tod = tod;
			isTZAdjustField = isTZAdjust;
		}

		/// <summary>
		/// Built with DateTime.MinValue, so IsGap is true for it.
		/// </summary>
		public static TimeField Gap = new TimeField (1440, false, DateTime.MinValue);

		public static TimeField TimeFieldFactory (int tod, AspenTimeZoneInfo tz, bool isTZAdjust, DateTime curDate) {
			// Only minutes 1 to 1439 pass; 0 or 1440 gives Gap.
			if (tod >= 1440 || tod <= 0) {
				return Gap;
			} else if (curDate.Date == DateTime.MaxValue.Date || curDate.Date == DateTime.MinValue.Date) {
				return Gap;
			} else {
				// For example, tod 570 gives 09:30 local on curDate, which is then converted to
				// UTC using tz.
				DateTime t = curDate.Date.AddMinutes (tod);
				t = AspenTimeZoneInfo.ConvertToUTC (tz, t);
				return new TimeField (tod, isTZAdjust, t);
			}
		}

		public bool IsDateField { get {
				return isDateField;
			}
		}

		public bool IsTZAdjustField { get {
				return isTZAdjustField;
			}
		}
		
		public override bool IsGap {
			get {
				return time == DateTime.MinValue;
			}
		}

		public DateTime TimeValue {
			get {
				return time;
			}
		}

		public int TOD {
			get {
				return tod;
			}
		}

		public override int CompareTo (object o) {
			TimeField f = o as TimeField;
			if (f == null) {
				return base.CompareTo (o);
			}
			// Gaps sort before non-gaps; two gaps share MinValue and compare equal below.
			if (IsGap && !f.IsGap) {
				return -1;
			} else if (!IsGap && f.IsGap) {
				return 1;
			}
			if (time < f.time) {
				return -1;
			} else if (time > f.time) {
				return 1;
			} else {
				return 0;
			}
		}
		
		public override object ToPrimitiveObject () {
			if (IsGap) {
				return "";
			}
			if (isDateField) {
				return time.ToShortDateString ();
			} else {
				if (TOD < 0 && TOD != int.MinValue) {
					return "-" + time.ToString (AspenDate.TimePattern ());
				} else {
					return time.ToString (AspenDate.TimePattern ());
				}
			}
		}

		/// <summary>
		/// tod and both flags are ignored, matching GetHashCode.
		/// </summary>
		public override bool Equals (object obj) {
			TimeField other = obj as TimeField;
			if (other == null) {
				return false;
			} else {
				return time == other.time;
			}
		}

		public override int GetHashCode () {
			return time.GetHashCode ();
		}

		public override string ToString () {
			if (IsGap) {
				return "Gap";
			}
			CultureInfo ci = new CultureInfo ("en-US");
			if (isDateField) {
				return "t" + time.ToString ("dd/MM/yyyy HH:mm:ss", ci);
			} else {
				return "f" + time.ToString ("dd/MM/yyyy HH:mm:ss", ci);				
			}
		}

	}

}
