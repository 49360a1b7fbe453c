/*
 * Splits one notice into its separate flex contract updates, parsing them on the first getNotices
 * call and returning that same list on later calls.
 */
using System.Collections.Generic;
using SelreVel.Core.API.Util;
using SelreVel.Core.Msg.FlexNetNotice;

namespace SelreVel.Core.Msg.asapNotice {
	/// <summary>
	/// Notice carrying a set of flex contract updates.
	/// </summary>
    internal class FlexContractUpdateNotice : BaseServerNotice
    {
        private List<FlexSingleContractNotice> cachedNoticeSet;

		internal FlexContractUpdateNotice(byte[] msg) 
            : base(msg) {
		}

        internal List<FlexSingleContractNotice> getNotices()
        {
            if (cachedNoticeSet != null)
                return cachedNoticeSet;

            cachedNoticeSet = new List<FlexSingleContractNotice>();

            int offset = 17;
            while (offset < Bytes.Length)
            {
                // Each record's first byte gives its size minus 6; a byte of 10 copies 16 bytes
                // starting at 17, which moves the next record to 33.
                byte[] singleNotice = new byte[Bytes[offset] + 6];
                for (int j = 0; j < singleNotice.Length; j++)
                    singleNotice[j] = Bytes[offset + j];

                cachedNoticeSet.Add(FlexSingleContractNotice.factory(singleNotice));

                offset += singleNotice.Length;
            }

            return cachedNoticeSet;
        }
    }
} // end package
