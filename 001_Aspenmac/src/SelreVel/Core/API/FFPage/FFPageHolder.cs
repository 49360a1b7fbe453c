using System;
using System.Text;
using System.Collections.Generic;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.API.FFPage
{
    /// <summary>
    /// Container class for a given page.
    /// </summary>
    public class FFPageHolder
    {
        // Pages can have a maximum of 32 tags.
        const int MAX_FFTAGS = 32;
        // always 4 pad bytes
        const int PAD_LEN = 4;
        // Constants for the structure of CTDR109.
        const int SUM_OFFSET = 0;
        const int SUM_LEN = 2;
        const int PAGE_OFFSET = 2;
        const int PAGE_LEN = 2;
        const int CYCLE_OFFSET = 4;
        const int CYCLE_LEN = 2;
        const int TIME_OFFSET = 6;   //Time is in minutes from 1900
        const int TIME_LEN = 4;

        //GW Specific Data after Time
        const int FEED_INFO_OFFSET = TIME_OFFSET + TIME_LEN;
        /// <summary>
        /// Must equal the GW block length, 4+2+1+1+2+4 = 14, because INFO_COUNT_OFFSET is placed
        /// right after it at 24.
        /// </summary>
        const int FEED_INFO_LEN = 14;

        /// <summary>
        /// The GW fields (bytes 10–23) and BI fields (bytes 10–19) overlay the same bytes after
        /// Time. Both readings are decoded for every page; for example, the rtffcset bytes 14–15
        /// are the same bytes as BIWrap's neighbour BI_INFO_NEXT.
        /// </summary>
        const int GW_INFO_TIMER_OFFSET = TIME_OFFSET + TIME_LEN;
        const int GW_INFO_TIMER_LEN = 4;
        const int GW_INFO_RTFFCSET_OFFSET = GW_INFO_TIMER_OFFSET + GW_INFO_TIMER_LEN;
        const int GW_INFO_RTFFCSET_LEN = 2;
        const int GW_INFO_MAPPEDFROM_OFFSET = GW_INFO_RTFFCSET_OFFSET + GW_INFO_RTFFCSET_LEN;
        const int GW_INFO_MAPPEDFROM_LEN = 1;
        const int GW_INFO_MAPPEDTO_OFFSET = GW_INFO_MAPPEDFROM_OFFSET + GW_INFO_MAPPEDFROM_LEN;
        const int GW_INFO_MAPPEDTO_LEN = 1;
        const int GW_INFO_MPAGE_OFFSET = GW_INFO_MAPPEDTO_OFFSET + GW_INFO_MAPPEDTO_LEN;
        const int GW_INFO_MPAGE_LEN = 2;
        const int GW_INFO_PAD_OFFSET = GW_INFO_MPAGE_OFFSET + GW_INFO_MPAGE_LEN;
        const int GW_INFO_PAD_LEN = PAD_LEN;

        //BI Specific Data after Time (non-reuters pages)
        const int BI_INFO_WRAP_OFFSET = TIME_OFFSET + TIME_LEN;
        const int BI_INFO_WRAP_LEN = 2;
        const int BI_INFO_PREV_OFFSET = BI_INFO_WRAP_OFFSET + BI_INFO_WRAP_LEN;
        const int BI_INFO_PREV_LEN = 2;
        const int BI_INFO_NEXT_OFFSET = BI_INFO_PREV_OFFSET + BI_INFO_PREV_LEN;
        const int BI_INFO_NEXT_LEN = 2;
        const int BI_INFO_ROWS_OFFSET = BI_INFO_NEXT_OFFSET + BI_INFO_NEXT_LEN;
        const int BI_INFO_ROWS_LEN = 1;
        const int BI_INFO_COLS_OFFSET = BI_INFO_ROWS_OFFSET + BI_INFO_ROWS_LEN;
        const int BI_INFO_COLS_LEN = 1;
        const int BI_INFO_FIELDS_OFFSET = BI_INFO_COLS_OFFSET + BI_INFO_COLS_LEN;
        const int BI_INFO_FIELDS_LEN = 1;
        const int BI_INFO_PAGETYPE_OFFSET = BI_INFO_FIELDS_OFFSET + BI_INFO_FIELDS_LEN;
        const int BI_INFO_PAGETYPE_LEN = 1;

        //Tag Specific Data
        const int INFO_COUNT_OFFSET = TIME_OFFSET + TIME_LEN + FEED_INFO_LEN;
        const int INFO_COUNT_LEN = 2;
        const int INFO_TAGA_OFFSET = INFO_COUNT_OFFSET + INFO_COUNT_LEN;
        /// <summary>
        /// Tags take bytes 26–153, so BODY_OFFSET is 154.
        /// </summary>
        const int INFO_TAGA_LEN = 4 * MAX_FFTAGS;

        // Page Body Data
        const int BODY_OFFSET = INFO_TAGA_OFFSET + INFO_TAGA_LEN;

        //Store data so that we can kick out the FFPage.
        private byte[] myData;

        //Don't have to reparse if users asks for data a couple of times
        int rtffcset = 0;
        int wrap = 0;
        int tagCount = 0;
        List<int> tagsCache = null;
        char[] bodyCache = null;
        char[] padCache = null;
        DateTime time;

        /// <summary>
        /// A buffer shorter than 24 bytes throws while parseData reads the pad.
        /// </summary>
        internal FFPageHolder(byte[] data)
        {
            //Cannot store a reference to this data!
            //That will lead to page corruption!!
            myData = new byte[data.Length];
            for (int x = 0; x < myData.Length; x++)
            {
                myData[x] = data[x];
            }
            parseData();
        }

        //Parses out the information into objects for people to use.
        private void parseData()
        {
            tagCount = BytePacker.unpack2ByteNum(myData, INFO_COUNT_OFFSET);
            // the tag area holds at most MAX_FFTAGS entries and cannot extend past the data
            int availableTags = Math.Max(0, (myData.Length - INFO_TAGA_OFFSET) / 4);
            // The stored count is capped by 32 and by the data length. For example, a count of 40
            // in 100 bytes gives (100−26)/4 = 18 tags.
            tagCount = Math.Max(0, Math.Min(tagCount, Math.Min(MAX_FFTAGS, availableTags)));
            tagsCache = new List<int>();
            for (int x = 0; x < tagCount; x++)
            {// each tag field is 4 bytes
                tagsCache.Add(BytePacker.unpack4ByteNum(myData, INFO_TAGA_OFFSET + x * 4));
            }

            //The Page Body length is all the Data Length minus the offset to it
            int numOfBytes = Math.Max(0, myData.Length - BODY_OFFSET);
            // Pages shorter than 154 bytes get an empty body.
            bodyCache = new char[numOfBytes];
            //Get the Actual Body
            for (int x = 0; x < numOfBytes; x++)
            {
                // Each byte becomes one char in the range U+0000–U+00FF; no character set is
                // applied.
                bodyCache[x] = (char)myData[BODY_OFFSET + x];
            }

            //Get the remaining FEED info - 4 bytes
            padCache = new char[PAD_LEN];
            for (int x = 0; x < PAD_LEN; x++)
            {
                padCache[x] = (char)myData[GW_INFO_PAD_OFFSET + x];
            }

            // Four bytes holding minutes since 1900.
            time = AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(myData, TIME_OFFSET));

            //Store the data for Attributes
            rtffcset = BytePacker.unpack2ByteNum(myData, GW_INFO_RTFFCSET_OFFSET);
            //And for Colors and Unicode
            wrap = BytePacker.unpack2ByteNum(myData, BI_INFO_WRAP_OFFSET);
        }

        #region Public Interface
        // A simple (16 bit) unsigned checksum of the rest of message. Sum is used for data comparison.
        public int Sum
        {
            get
            {
                // Sum, Page, Cycle and the GW/BI byte fields are read from the copied buffer on
                // every call.
                return BytePacker.unpack2ByteNum(myData, SUM_OFFSET);
            }
        }

        // FID of the requested page
        public int Page
        {
            get
            {
                return BytePacker.unpack2ByteNum(myData, PAGE_OFFSET);
            }
        }

        // page cycle
        public int Cycle
        {
            get
            {
                return BytePacker.unpack2ByteNum(myData, CYCLE_OFFSET);
            }
        }

        // page update time
        public DateTime Time
        {
            get
            {
                return time;
            }
        }

        //Returns how many tags are on this page
        public int TagCount
        {
            get
            {
                return tagCount;
            }
        }

        //Returns the tags on this page.
        public List<int> Tags
        {
            // Returns the internal list and array, so changes made by callers alter this holder.
            get
            {
                return tagsCache;
            }
        }

        //Returns the page body
        public char[] Body
        {
            get
            {
                return bodyCache;
            }
        }

        // GrayWolf Specific Parameters
        public long GWTimer
        {
            get
            {
                return BytePacker.unpack4ByteNum(myData, GW_INFO_TIMER_OFFSET);
            }
        }
        public bool GWQuotePage
        {
            get
            {
                return (rtffcset & 0x01) != 0;
            }
        }
        public bool GWRTFF
        {
            get
            {
                return (rtffcset & 0x100) != 0;
            }
        }
        public int GWCharSet
        {
            get
            {
                // Bits 9–11: for rtffcset 0x0B01, 0x0A00 >> 9 gives 5, and GWQuotePage and GWRTFF
                // are both true.
                return ((rtffcset & 0x0E00) >> 9);
            }
        }
        public bool GWMappedFrom
        {
            get
            {
                return (myData[GW_INFO_MAPPEDFROM_OFFSET] != 0);
            }
        }
        public bool GWMappedTo
        {
            get
            {
                return (myData[GW_INFO_MAPPEDTO_OFFSET] != 0);
            }
        }
        //If we're mapped, what page are we?
        public int GWMappedPage
        {
            get
            {
                return BytePacker.unpack2ByteNum(myData, GW_INFO_MPAGE_OFFSET);
            }
        }
        //Returns junk "pad" characters - for GW this is timezone information in bate format from the TSM
        public char[] GWPad
        {
            get
            {
                return padCache;
            }
        }

        // Non-reutersID Specific Parameters
        public bool BIUnicode
        {
            get
            {
                return (wrap & 0x01) != 0;
            }
        }
        public bool BIColors
        {
            get
            {
                return (wrap & 0x02) != 0;
            }
        }

        public bool BIAttribs
        {
            get
            {
                return (wrap & 0x04) != 0;
            }
        }

        // this field tells FF its time to reload from the database.  Your connection should retry at a later date 
        //        if this field is true.
        public bool BIReload
        {
            get
            {
                return (wrap & 0x08) != 0;
            }
        }
        public bool BISomeAuth
        {
            get
            {
                return (wrap & 0x10) != 0;
            }
        }

        // If this is a wrappable field it'll be filled here.
        public int BIWrap
        {
            get
            {
                // Bits 5–15 of the 16-bit word, 0–2047. For wrap 0x0123: 0x0120 >> 5 = 9, and
                // BIUnicode and BIColors are true.
                return ((wrap & 0x000FFE0) >> 5);
            }
        }

        // expected number of rows/cols of the page. This should be used by clients to resize their 
        //     the application window.
        public int BIRows
        {
            get
            {
                return (myData[BI_INFO_ROWS_OFFSET]);
            }
        }
        public int BICols
        {
            get
            {
                return (myData[BI_INFO_COLS_OFFSET]);
            }
        }

        public int BIFields
        {
            get
            {
                return (myData[BI_INFO_FIELDS_OFFSET]);
            }
        }
        // previous page number, zero terminated
        public int BIPrev
        {
            get
            {
                return BytePacker.unpack2ByteNum(myData, BI_INFO_PREV_OFFSET);
            }
        }
        // next page number, zero terminated
        public int BINext
        {
            get
            {
                return BytePacker.unpack2ByteNum(myData, BI_INFO_NEXT_OFFSET);
            }
        }
        //Is this page flashing?
        public bool BIBlinkers
        {
            get
            {
                return (myData[BI_INFO_PAGETYPE_OFFSET] & 0x01) != 0;
            }
        }
        //Page type
        public char BIPageType
        {
            get
            {
                // Bit 0 is the blink flag; the page type is bits 1–7, 0–127.
                return (char)((myData[BI_INFO_PAGETYPE_OFFSET] & 0xFE) >> 1);
            }
        }
        #endregion

        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            ret.Append("FFPageHolder");
            ret.Append(" Sum " + Sum + ", Page " + Page + ", Cycle " + Cycle
                + ", Time " + Time + ", TagCount " + TagCount);
            for (int i = 0; i < TagCount; i++)
            {
                ret.Append((", Tag[" + (i + 1)) + "]=" + Tags[i]);
            }
            char[] tmp = new char[GWPad.Length];
            for (int x = 0; x < GWPad.Length; x++)
            {
                // Non-alphanumeric pad bytes become spaces so that control bytes stay out of the
                // log text.
                tmp[x] = char.IsLetterOrDigit(GWPad[x]) ? GWPad[x] : ' ';
            }
            ret.Append(", GWTimer " + GWTimer + ", GWQuotePage " + GWQuotePage + ", GWRTFF " + GWRTFF + ", GWCharSet " + GWCharSet
             + ", GWMappedFrom " + GWMappedFrom + ", GWMappedTo " + GWMappedTo + ", GWMappedPage " + GWMappedPage + ", GWPad " + new string(tmp).Trim()
             + ", BIUnicode " + BIUnicode + ", BIColors " + BIColors + ", BIAttribs " + BIAttribs + ", BIReload " + BIReload
             + ", BISomeAuth " + BISomeAuth + ", BIWrap " + BIWrap + ", BIPrev " + BIPrev + ", BINext " + BINext + ", BIRows " + BIRows + ", BICols " + BICols + ", BIFields " + BIFields
             + ", BIBlinkers " + BIBlinkers + ", BIPageType " + (BIPageType == 0 ? ' ' : BIPageType) + ", Body " + new string(Body));
            return ret.ToString();
        }
    }
}
