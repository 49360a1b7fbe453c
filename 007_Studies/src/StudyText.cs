/*
 * A text annotation drawn by a study, anchored by Price and Time, with alignment, colour and an
 * optional arrow. All of these are serialized, while Sentiment is not.
 */
using System;
using System.Runtime.Serialization;
using SelreVel.Windows.Media;

namespace SelreVel.Studies
{
	[DataContract]
	public class StudyText : DisplayItem
	{
        /// <summary>
        /// Price and Close start as NaN until they are assigned.
        /// </summary>
        private double price = double.NaN;
		private string text;
		private ThemeColor color = ThemeColor.White;
		private System.Windows.HorizontalAlignment horizAlignment;
		private System.Windows.VerticalAlignment vertAlignment;
		private double close = double.NaN;
        private SentimentFlag sentiment;
        private DateTime time;
        private bool drawArrow;

		[DataMember]
		public ThemeColor Color 
		{ 
			get 
			{
				return color;
			} 
			set
			{
				color = value;
			}
		}

		[DataMember]
		public bool DrawArrow
		{
			get
			{
				return drawArrow;
			}
			set
			{
				drawArrow = value;
			}
		}

		[DataMember]
		public double Close
		{
			get
			{
				return close;
			}
			set
			{
				close = value;
			}
		}

		[DataMember]
		public DateTime Time
		{
			get
			{
				return time;
			}
			set
			{
				time = value;
			}
		}

		[DataMember] 
		public System.Windows.HorizontalAlignment HorizontalAlignment
		{
			get
			{
				return horizAlignment;
			}
			set
			{
				horizAlignment = value;
			}
		}

		[DataMember]
		public double Price
		{
			get
			{
				return price;
			}
			set
			{
				price = value;
			}
		}

		[DataMember]
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		[DataMember]
		public System.Windows.VerticalAlignment VerticalAlignment
		{
			get
			{
				return vertAlignment;
			}
			set
			{
				vertAlignment = value;
			}
		}

        /// <summary>
        /// This property has no DataMember, so the sentiment is not kept when the item is
        /// serialized.
        /// </summary>
        public SentimentFlag Sentiment
        {
            get
            {
                return sentiment;
            }
            set
            {
                sentiment = value;
            }
        }

		/// <summary>
		/// Returns the raw text, which is null when none was set.
		/// </summary>
		public override string ToString()
		{
			return text;
		}
    }
}
