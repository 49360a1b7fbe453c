using System;
using System.Collections.Generic;
using System.Text;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapServerResp
{
    /// <summary>
    /// The answer to GetHolidaysRqst: first a main response (QData 1) with the number of holiday tables (17-18)
    /// and whether one global table serves all (19); then one response per table: its index (17-18), id (19-20),
    /// name (21-52), the number of dates (53-54) and the dates in days since 1900 (55-, four bytes each).
    /// </summary>
    internal class GetHolidaysResp : BaseServerSynchResp
    {
        internal const byte GET_HOLIDAYS = 6;
        private const byte MAIN_QDATA = 1;

        private const int COUNT_OFFSET = 17;
        private const int STATE_OFFSET = 19;
        private const int MAIN_LEN = 20;

        private const int INDEX_OFFSET = 17;
        private const int ID_OFFSET = 19;
        private const int NAME_OFFSET = 21;
        private const int NAME_LEN = 32;
        private const int DATE_COUNT_OFFSET = 53;
        private const int DATES_OFFSET = 55;
        private const int DATE_LEN = 4;

        internal GetHolidaysResp(byte[] msg) : base(msg)
        {
        }

        /// <summary>The main response: how many tables follow and whether the global table serves all.</summary>
        internal GetHolidaysResp(int seqNum, int count, int state) : base(MAIN_LEN, seqNum)
        {
            RespType = GET_HOLIDAYS;
            QData = MAIN_QDATA;
            BytePacker.pack2ByteNum(Bytes, COUNT_OFFSET, count);
            Bytes[STATE_OFFSET] = (byte)state;
        }

        /// <summary>One holiday table.</summary>
        internal GetHolidaysResp(int seqNum, int index, int id, string name, DateTime[] dates)
            : base(DATES_OFFSET + dates.Length * DATE_LEN, seqNum)
        {
            RespType = GET_HOLIDAYS;
            BytePacker.pack2ByteNum(Bytes, INDEX_OFFSET, index);
            BytePacker.pack2ByteNum(Bytes, ID_OFFSET, id);
            BytePacker.writeString(Bytes, name, NAME_OFFSET, NAME_LEN);
            BytePacker.pack2ByteNum(Bytes, DATE_COUNT_OFFSET, dates.Length);
            for (int i = 0; i < dates.Length; i++)
                BytePacker.pack4ByteNum(Bytes, DATES_OFFSET + i * DATE_LEN, AspenDate.getDaysSince1900(dates[i]));
        }

        internal bool IsMain
        {
            get { return QData == MAIN_QDATA; }
        }

        internal int Count
        {
            get { return BytePacker.unpack2ByteNum(Bytes, COUNT_OFFSET); }
        }

        internal int State
        {
            get { return Bytes[STATE_OFFSET]; }
        }

        internal int Index
        {
            get { return BytePacker.unpack2ByteNum(Bytes, INDEX_OFFSET); }
        }

        internal int Id
        {
            get { return BytePacker.unpack2ByteNum(Bytes, ID_OFFSET); }
        }

        internal string HolidayName
        {
            get { return BytePacker.unpackString(Bytes, NAME_OFFSET); }
        }

        internal DateTime[] Dates
        {
            get
            {
                int count = BytePacker.unpack2ByteNum(Bytes, DATE_COUNT_OFFSET);
                DateTime[] dates = new DateTime[count];
                for (int i = 0; i < count; i++)
                    dates[i] = AspenDate.daysSince1900Factory(BytePacker.unpack4ByteNum(Bytes, DATES_OFFSET + i * DATE_LEN));
                return dates;
            }
        }

        public override string ToString()
        {
            if (IsMain)
                return "GetHolidaysResp main [Count: " + Count + ", State: " + State + ", " + base.ToString() + "]";
            return "GetHolidaysResp [Index: " + Index + ", Id: " + Id + ", Name: " + HolidayName + ", Dates: " + Dates.Length + ", " + base.ToString() + "]";
        }
    }
}
