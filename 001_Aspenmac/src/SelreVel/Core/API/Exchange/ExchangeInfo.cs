/*
 * Holds the details of one exchange copied from an exchange-info response: index, number, holiday
 * id, filter, type, name, description and open/close times. The response values are read once in
 * the internal constructor. Equality and hashing use the exchange number, while sorting uses the
 * name, so two entries can sort as equal without being Equals.
 */
using System;
using System.Text;
using SelreVel.Core.API.Instruments;
using SelreVel.Core.Msg.asapServerResp;

namespace SelreVel.Core.API.Exchange
{
    public class ExchangeInfo : IComparable
    {
        int index;
        int exchange;
        int holidayID;
        int filter;
        int type;
        string name;
        string description;
        OpenCloseTime[] oca;

        internal ExchangeInfo(GetExchangeInfoResp resp)
        {
            this.index = resp.Index;
            this.exchange = resp.Exchange;
            this.holidayID = resp.HolidayID;
            this.filter = resp.Filter;
            this.type = resp.Type;
            this.name = resp.Name;
            this.description = resp.Description;
            // Clone copies the array, so later changes to the response's array do not reach this
            // object. The OpenCloseTime elements are not themselves copied.
            this.oca = (OpenCloseTime[])resp.OCA.Clone();
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public int Exchange
        {
            get
            {
                return exchange;
            }
        }

        public int HolidayID
        {
            get
            {
                return holidayID;
            }
        }

        public int Filter
        {
            get
            {
                return filter;
            }
        }

        public int Type
        {
            get
            {
                return type;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public OpenCloseTime[] OCA
        {
            get
            {
                return oca;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("ExchangeInfo [");
            sb.Append(", Name : " + Name);
            sb.Append(" - " + Description);
            sb.Append(", Exchange : " + Exchange);
            sb.Append(", HolidayID : " + HolidayID);
            sb.Append(", Filter : " + Filter);
            sb.Append(", Type : " + Type);
            OpenCloseTime[] tmpOCA = OCA;
            sb.Append(", OCA = ");
            // Only entries whose open time is earlier than their close time are printed; the
            // others are skipped.
            for (int x = 0; x < tmpOCA.Length; x++)
            {
                if (tmpOCA[x].OpenTimeMSM < tmpOCA[x].CloseTimeMSM)
                {
                    sb.Append("oca[" + x + "] = " + ((OpenCloseTime)tmpOCA[x]).ToString() + " ");
                }
            }
            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Two infos with the same exchange number are equal whatever their names or times.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExchangeInfo other = obj as ExchangeInfo;

            if (other == null)
            {
                return false;
            }

            return (exchange == other.exchange);
        }

        public override int GetHashCode()
        {
            return exchange.GetHashCode();
        }

        #region IComparable Members

        /// <summary>
        /// Orders by name using String.Compare; a null or non-ExchangeInfo argument returns -1.
        /// </summary>
        public int CompareTo(Object obj)
        {
            ExchangeInfo other = obj as ExchangeInfo;

            if (other == null)
            {
                return -1;
            }

            return String.Compare(name, other.name);
        }

        #endregion
    }
}
