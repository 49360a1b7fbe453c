/*
 * Decodes a tag-value byte message into an ordered list of typed field objects for one contract
 * notice, and renders them as a one-line string. The constructor walks the buffer from offset 5.
 * For each one-byte tag it asks SkipByte whether the current flags byte means the value should be
 * stepped over; otherwise it decodes a value whose width follows from the tag into a FlexMTabField
 * subclass. An MTAB_mflag tag replaces the flags state that SkipByte reads for every later tag, so
 * a flags byte must come before the fields it governs. A failed read drops only the field being
 * read, and the resulting list is exposed through Fields and joined by BigString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelreVel.Core.Msg.FlexNetNotice
{
    /// <summary>
    /// Adds per-field decoding on top of the single-contract notice. The base is built only from
    /// inum and type, so everything taken from the message bytes is held in the fields list.
    /// </summary>
    class FlexExtendedNotice:FlexSingleContractNotice
    {
        /// <summary>
        /// Decoded fields in the order their tags appear in the message. Skipped tags, tags with no
        /// decoding branch and fields whose read threw are absent, so an index here does not match
        /// a tag's position in the buffer.
        /// </summary>
        private IList<FlexMTabField> fields;

        /// <summary>
        /// Returns how many value bytes to step over for a tag under the given flags byte, or -1
        /// when the tag should be decoded normally. Tags not listed in the switch get -1 under any
        /// flags value. Each skip width equals the width the constructor would otherwise read for
        /// that tag, so the cursor lands on the next tag either way.
        /// </summary>
        private int SkipByte(FlexMTabField.MTabField field, byte mflag)
        {
            // Bit 0x80 selects the bid/ask layout and bit 0x40 only refines it. The two bits are
            // tested separately, so a flags byte of 0x40 alone gives the same result as 0 for
            // every case below.
            bool bidAskMsg = (mflag & 0x80) != 0;
            bool bidOnly = (mflag & 0x40) != 0;
            // -1 means decode. The caller tests skp > 0, so 0 would also mean decode, but no case
            // returns it.
            int num = -1;
            switch (field)
            {
                // The two-byte sizes are stepped over when 0x80 is set. With mflag 0x80, an
                // MTAB_bid_sz tag plus its two bytes moves the cursor by 1 + 2 and adds nothing.
                // With mflag 0, the same bytes become a BidSize.
                case FlexMTabField.MTabField.MTAB_bid_sz:
                case FlexMTabField.MTabField.MTAB_ask_sz:
                    if (bidAskMsg)
                            num = 2;
                    break;
                // These tags are skipped only when both bits are set. mflag 0xC0 skips them, while
                // 0x80 alone lets them be decoded into the BidDeltaN and AskDeltaN types.
                case FlexMTabField.MTabField.MTAB_bid_1:
                case FlexMTabField.MTabField.MTAB_ask_1:
                case FlexMTabField.MTabField.MTAB_bid_2:
                case FlexMTabField.MTabField.MTAB_ask_2:
                case FlexMTabField.MTabField.MTAB_bid_3:
                case FlexMTabField.MTabField.MTAB_ask_3:
                case FlexMTabField.MTabField.MTAB_bid_4:
                case FlexMTabField.MTabField.MTAB_ask_4:
                    if(bidAskMsg && bidOnly)
                        num = 2;
                    break;
                // The level sizes take the opposite half: they are skipped when 0x80 is set and
                // 0x40 is clear. With mflag 0x80 the sizes are dropped and the MTAB_bid_N/ask_N
                // values kept; with 0xC0 it is the reverse.
                case FlexMTabField.MTabField.MTAB_bid_sz_1:
                case FlexMTabField.MTabField.MTAB_ask_sz_1:
                case FlexMTabField.MTabField.MTAB_bid_sz_2:
                case FlexMTabField.MTabField.MTAB_ask_sz_2:
                case FlexMTabField.MTabField.MTAB_bid_sz_3:
                case FlexMTabField.MTabField.MTAB_ask_sz_3:
                case FlexMTabField.MTabField.MTAB_bid_sz_4:
                case FlexMTabField.MTabField.MTAB_ask_sz_4:
                    if(bidAskMsg && !bidOnly)
                        num = 2;
                    break;
                // The four-byte sizes and extended levels are skipped whenever 0x80 is clear,
                // which includes the starting mflag of 0. They are therefore decoded only after an
                // MTAB_mflag tag with 0x80 set has been read earlier in the same message.
                case FlexMTabField.MTabField.MTAB_new_bid_sz:
                case FlexMTabField.MTabField.MTAB_new_ask_sz:
                case FlexMTabField.MTabField.MTAB_bid_ext_1:
                case FlexMTabField.MTabField.MTAB_ask_ext_1:
                case FlexMTabField.MTabField.MTAB_bid_ext_2:
                case FlexMTabField.MTabField.MTAB_ask_ext_2:
                case FlexMTabField.MTabField.MTAB_bid_ext_3:
                case FlexMTabField.MTabField.MTAB_ask_ext_3:
                case FlexMTabField.MTabField.MTAB_bid_ext_4:
                case FlexMTabField.MTabField.MTAB_ask_ext_4:
                    if (!bidAskMsg)
                        num = 4;
                    break;
                // Same gating with a two-byte width: MTAB_trade_flags and MTAB_status are decoded
                // only while 0x80 is set.
                case FlexMTabField.MTabField.MTAB_trade_flags:
                case FlexMTabField.MTabField.MTAB_status:
                    if (!bidAskMsg) 
                        num = 2;
                    break;
                // Eight-byte values under the same rule. With mflag 0, one of these tags moves the
                // cursor by 9 bytes in total: 1 for the tag and 8 skipped.
                case FlexMTabField.MTabField.MTAB_idx_buyvol_ext:
                case FlexMTabField.MTabField.MTAB_idx_volume_ext:
                    if (!bidAskMsg)
                        num = 8;
                    break;
            }
            // Leaving the switch with num still -1, including for every tag without a case, sends
            // the tag to the decoding chain.
            return num;
        }


        /// <summary>
        /// Parses msg into fields starting at offset 5; the bytes before that offset are not read
        /// here. A null msg throws from the loop condition, which sits outside the try block.
        /// </summary>
        internal FlexExtendedNotice(byte[] msg, int inum, NOTICE_TYPE type) : base(inum, type)
        {
            fields = new List<FlexMTabField>();
            // Cursor into msg. It only moves forward, and each loop pass advances it by at least
            // the tag byte, so the loop ends for any non-null input.
            int curr = 5;

            // Flags byte consulted by SkipByte. It starts at 0, so until an MTAB_mflag tag is
            // seen, every 0x80-gated tag is handled as if the bid/ask bit were clear. Each later
            // MTAB_mflag replaces it for the tags that follow.
            byte mflag = 0;

            while (curr < msg.Length)
            {
                // Stays null unless a branch below builds a field, so skipped tags, unmatched tags
                // and failed reads all add nothing to the list.
                FlexMTabField field = null;
                // The byte is cast to the enum as is. A value that no branch below matches
                // consumes only this tag byte, and the next byte is taken as a new tag.
                FlexMTabField.MTabField mtabField = (FlexMTabField.MTabField)msg[curr++];
                try
                {
                    // The skip check runs before decoding, so a gated tag never reaches its branch
                    // below. The continue also bypasses the null test at the bottom.
                    int skp = SkipByte(mtabField, mflag);
                    if (skp > 0)
                    {
                        // Steps over the value bytes so the next pass starts on the following tag.
                        curr += skp;
                        continue;
                    }
                    else if(mtabField == FlexMTabField.MTabField.MTAB_mflag)
                    {
                        // The new flags apply from the next tag onward and are also recorded as an
                        // MFlag field. If the tag is the last byte, msg[curr] throws and the catch
                        // drops the field. mflag keeps its old value, and the loop ends because
                        // curr already equals the length.
                        mflag = msg[curr];
                        field = new FlexMTabField.MFlag(mflag);
                        curr++;
                    }
                     // This starts a new if chain rather than continuing the one above, so after
                     // an MTAB_mflag tag every test below is still evaluated. None of them matches
                     // that tag, and field keeps the MFlag value.
                     if (mtabField == FlexMTabField.MTabField.MTAB_high)
                    {
                        // Four-byte integer values use unpack4ByteNum, and the cursor moves by 4
                        // only after the read returns. If the read throws, parsing resumes at the
                        // byte right after the tag.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.High(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_low)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Low(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_prev)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Prev(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_open)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Open(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_volume)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Vol(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_tvol)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.TVol(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_high52)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.High52(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_low52)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Low52(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_condition)
                    {
                        // One-byte value kept as an unsigned byte; the cursor moves by 1.
                        byte c = msg[curr];
                        ++curr;
                        field = new FlexMTabField.Condition(c);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_high52_alert)
                    {
                        // Two-byte integer values use unpack2ByteNum and advance the cursor by 2.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.High52Alert(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_low52_alert)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.Low52Alert(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_eps)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.EPS(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_yield)
                    {
                        // BitConverter.ToSingle reads four bytes in the host machine's byte order
                        // rather than going through BytePacker. With fewer than four bytes left it
                        // throws, and the catch drops the field.
                        float val = BitConverter.ToSingle(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Yield(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_byield)
                    {
                        float val = BitConverter.ToSingle(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BYield(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ayield)
                    {
                        float val = BitConverter.ToSingle(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AYield(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_yield_hst)
                    {
                        float val = BitConverter.ToSingle(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.YieldHist(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_yield_chg)
                    {
                        float val = BitConverter.ToSingle(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.YieldChg(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_settle)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Settle(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_oi)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.OI(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_open2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Open2(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_close)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Close(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_close2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Close2(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_tot_oi)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.TotOI(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_tot_vol)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.TotVol(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_up_doc)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.UpDoc(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_chksum)
                    {
                        // The checksum is stored as a field like any other; nothing in this parser
                        // compares it with the message bytes.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.ChkSum(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Bid(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Ask(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_trade)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Trade(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_last)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Last(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_last_time)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.LastTime(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_vwap)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.VWAP(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_sz)
                    {
                        // Reached only while mflag has 0x80 clear, since SkipByte steps over this
                        // tag otherwise. In the opposite case, MTAB_new_bid_sz produces the same
                        // BidSize type from four bytes.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidSize(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_sz)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskSize(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_ask_base)
                    {
                        // Not listed in SkipByte, so this four-byte value is decoded under every
                        // flags value.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidAskBase(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_1)
                    {
                        // Reached unless mflag has both 0x80 and 0x40 set.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidDelta1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_1)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskDelta1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_sz_1)
                    {
                        // Reached unless mflag has 0x80 set with 0x40 clear.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidSize1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_sz_1)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskSize1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_tb_1)
                    {
                        // MTAB_bid_tb_N and MTAB_ask_tb_N have no case in SkipByte and are decoded
                        // under every flags value.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidTB1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_tb_1)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskTB1(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidDelta2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskDelta2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_sz_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidSize2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_sz_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskSize2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_tb_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidTB2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_tb_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskTB2(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidDelta3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskDelta3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_sz_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidSize3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_sz_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskSize3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_tb_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidTB3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_tb_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskTB3(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidDelta4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskDelta4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_sz_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidSize4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_sz_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskSize4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_tb_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.BidTB4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_tb_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.AskTB4(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_value)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.Value(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_expire)
                    {
                        // Two-byte value, not gated by the flags.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.Expire(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_tradeside)
                    {
                        // Four-byte value, not gated by the flags.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.TradeSide(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_all_field_request)
                    {
                        // Single byte kept as a byte value, not gated by the flags.
                        byte val = msg[curr];
                        curr += 1;
                        field = new FlexMTabField.AllFieldRequest(val);

                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_new_bid_sz)
                    {
                        // Reached only while mflag has 0x80 set. The four-byte value is wrapped in
                        // the same BidSize type as the two-byte MTAB_bid_sz, so readers of Fields
                        // see one size type under both layouts; the same holds for AskSize below.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidSize(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_new_ask_sz)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AskSize(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_ext_1)
                    {
                        // Extended level values are four bytes each and, like the new sizes, are
                        // decoded only while 0x80 is set.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidExt1(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_ext_1)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AskExt1(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_ext_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidExt2(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_ext_2)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AskExt2(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_ext_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidExt3(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_ext_3)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AskExt3(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_bid_ext_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.BidExt4(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_ask_ext_4)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.AskExt4(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_trade_flags)
                    {
                        // Two-byte value, decoded only while mflag has 0x80 set; MTAB_status below
                        // follows the same rule.
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.TradeFlags(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_status)
                    {
                        int val = SelreVel.Core.Util.BytePacker.unpack2ByteNum(msg, curr);
                        curr += 2;
                        field = new FlexMTabField.Status(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_idx_buyvol_ext)
                    {
                        // Eight-byte values are read through unpack8ByteNum into a long. The two
                        // idx tags are decoded only while 0x80 is set.
                        long val = SelreVel.Core.Util.BytePacker.unpack8ByteNum(msg, curr);
                        curr += 8;
                        field = new FlexMTabField.BuyVolumeExt(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_idx_volume_ext)
                    {
                        long val = SelreVel.Core.Util.BytePacker.unpack8ByteNum(msg, curr);
                        curr += 8;
                        field = new FlexMTabField.VolumeExt(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_buy_value)
                    {
                        // MTAB_buy_value and MTAB_sell_value are also eight bytes but have no case
                        // in SkipByte, so they are decoded under any flags value.
                        long val = SelreVel.Core.Util.BytePacker.unpack8ByteNum(msg, curr);
                        curr += 8;
                        field = new FlexMTabField.BuyValue(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_sell_value)
                    {
                        long val = SelreVel.Core.Util.BytePacker.unpack8ByteNum(msg, curr);
                        curr += 8;
                        field = new FlexMTabField.SellValue(val);
                    }
                     else if (mtabField == FlexMTabField.MTabField.MTAB_ato_vol)
                    {
                        // Four-byte value, not gated by the flags.
                        int val = SelreVel.Core.Util.BytePacker.unpack4ByteNum(msg, curr);
                        curr += 4;
                        field = new FlexMTabField.ATOVolume(val);
                    }
                    else if (mtabField == FlexMTabField.MTabField.MTAB_vwap_ext)
                    {
                        // The byte is read as a signed value, so 0xFF becomes -1 and 0x80 becomes
                        // -128.
                        sbyte c = (sbyte)msg[curr];
                        ++curr;
                        field = new FlexMTabField.VWAPExt(c);
                    }
                    
                }
                catch (Exception )
                {
                    // Any exception from the reads drops only the current field. curr keeps
                    // whatever value it had when the exception was thrown, and the loop carries on
                    // from there.
                    field = null;
                }
                // Only built fields are added, so the list never holds nulls.
                if (field != null)
                {
                    fields.Add(field);
                }
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so a caller that changes it changes this notice's
        /// fields.
        /// </summary>
        internal IList<FlexMTabField> Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// Builds one line from the runtime type name, then the base's string, then each field's
        /// own BigString prefixed by " , ", in list order. With an empty list, only the first two
        /// parts appear.
        /// </summary>
        internal override string BigString()
        {
            StringBuilder str = new StringBuilder();
            str.Append(GetType().Name + base.BigString());
            foreach (FlexMTabField field in fields)
                str.Append(" , " + field.BigString());
            return str.ToString();
        }

    }
}
