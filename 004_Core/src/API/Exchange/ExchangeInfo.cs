/*
 * Holds a snapshot of one exchange taken from a GetExchangeInfoResp and exposes its fields as
 * read-only properties, each tagged with localizable category and description attributes and
 * covered by LocalizableTypeConverter. Equals and GetHashCode use the exchange number, while
 * CompareTo sorts by name, so two entries can compare as 0 without being equal.
 */
using System;
using System.Text;
using System.ComponentModel;
using SelreVel.Core.API.Util;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.API.Exchange;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.Exchange
{
	[TypeConverter(typeof(LocalizableTypeConverter))]
	public class ExchangeInfo : IComparable
	{
		private int index;
		private int exchange;
		private int holidayID;
		private int filter;
		private int type;
		private string name;
		private string description;
		private OpenCloseTime[] oca;

		/// <summary>
		/// The open/close array is cloned so that later changes to the response's array do not
		/// reach this object; the clone is shallow.
		/// </summary>
		internal ExchangeInfo(GetExchangeInfoResp resp)
		{
		    index = resp.Index;
		    exchange = resp.Exchange;
		    holidayID = resp.HolidayID;
		    filter = resp.Filter;
		    type = resp.Type;
		    name = resp.Name;
		    description = resp.Description;
            oca = (OpenCloseTime[])resp.OCA.Clone();
		}

		/// <summary>
		/// ReadOnly marks each property as not editable in property-grid style editors. The
		/// category and description attributes each take a key together with the ExchangeInfo type.
		/// </summary>
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Index.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public int Index { get { return this.index; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Exchange.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public int Exchange { get { return this.exchange; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("HolidayID.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public int HolidayID { get { return this.holidayID; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Filter.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public int Filter { get { return this.filter; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Type.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public int Type { get { return this.type; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Name.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public string Name { get { return this.name; } }
	
		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("Description.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public string Description { get { return this.description; } }

		[LocalizableCategory("Exchange Information", typeof(ExchangeInfo))]
		[LocalizableDescription("OCA.Description", typeof(ExchangeInfo))]
		[ReadOnly(true)]
		public OpenCloseTime[] OCA { get { return this.oca; } }
	
        /// <summary>
        /// Prints every field except Index, then only the open/close entries whose open time is
        /// before their close time, each with its array position.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuf = new StringBuilder("ExchangeInfo [");
            strBuf.Append("Name : " + this.Name);
            strBuf.Append(" - " + this.Description);
            strBuf.Append(", Exchange : " + this.Exchange);
            strBuf.Append(", HolidayID : " + this.HolidayID);
            strBuf.Append(", Filter : " + this.Filter);
            strBuf.Append(", Type : " + this.Type);
            OpenCloseTime[] oca = this.OCA;
            strBuf.Append(", OCA = ");
            for (int i = 0; i < oca.Length; i++)
            {
                // Entries whose open time is not before their close time are skipped; if only the
                // second of three qualifies, just "oca[1] = ..." appears.
                if (oca[i].OpenTimeMSM < oca[i].CloseTimeMSM)
                {
                    strBuf.Append("oca[" + i + "] = " + oca[i] + " ");
                }
            }
            strBuf.Append("]");
            return strBuf.ToString();
        }

        /// <summary>
        /// Equality uses the exchange number only, the same key ExchangeCollection stores entries
        /// under.
        /// </summary>
        public override bool Equals(object obj)
		{
			ExchangeInfo rhs = obj as ExchangeInfo;
			if (rhs == null)
			{
				return false;
			}
			return (this.exchange == rhs.exchange);
		}

		public override int GetHashCode()
		{
			return this.exchange;
		}

		/// <summary>
		/// String.Compare on names is culture-sensitive and treats a null name as less than any
		/// string. A null or non-ExchangeInfo argument gives -1.
		/// </summary>
		public int CompareTo(object obj)
		{
			ExchangeInfo rhs = obj as ExchangeInfo;
			if (rhs == null)
			{
				return -1;
			}
			return String.Compare(this.name, rhs.name);
		}
	}
}
