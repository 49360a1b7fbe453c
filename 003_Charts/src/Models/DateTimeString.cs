/*
 * DateTimeString pairs a DateTime with a format string, so the value renders in that format
 * through ToString while the raw DateTime stays available.
 */
namespace SelreVel.Charts.Models
{
    using System;

    public class DateTimeString
    {
        DateTime dt;
        string format;

        public DateTimeString(DateTime dateTime, string format)
        {
            this.dt = dateTime;
            this.format = format;
        }

        public DateTime DateTime
        {
            get { return this.dt; }
        }
        public override string ToString()
        {
            // A null or empty format gives DateTime's default general format.
            return this.dt.ToString(this.format);
        }
    }
}
