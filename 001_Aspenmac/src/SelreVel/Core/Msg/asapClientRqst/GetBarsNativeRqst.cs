/*
 * Builds a code-144 request for bars. Fixed fields start at offset 17: a 4-byte inum, a 2-byte
 * bar-back, a 2-byte bar width, 4-byte start and end times, a 2-byte time-and-sale flag and a
 * 33-byte request ID, followed by an ASCII symbol from offset 68. Each property packs or unpacks
 * its field directly in the shared Bytes buffer through BytePacker, so a value read back is the
 * value that goes out. InstID and a second copy of the request ID are held only in fields and are
 * not written to the buffer.
 */
using System;
using System.Text;
using SelreVel.Core.API.TimeServices;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>Class to process GetBars request on the client side. </summary>
	internal class GetBarsNativeRqst:BaseClientSynchRqst
	{
		internal const int IGNORE_DELETED_BARS = 1;
		internal const int INCLUDED_DELETED_BARS = 0;
		
		private const int INUM_OFFSET = 17;
		private const int INUM_LEN = 4;

		private const int BARBACK_OFFSET = 21;
		private const int BARBACK_LEN = 2;

		private const int BAR_WIDTH_OFFSET = 23;
		private const int BAR_WIDTH_LEN = 2;

		private const int START_TIME_OFFSET = 25;
		private const int START_TIME_LEN = 4;

		private const int END_TIME_OFFSET = 29;
		private const int END_TIME_LEN = 4;
		
		private const int IS_TIMEANDSALE_OFFSET = 33;
		private const int IS_TIMEANDSALE_LEN = 2;

		/// <summary>
		/// 35 + 33 = 68, so the ID slot ends exactly where the symbol starts, and an ID must fit in
		/// 33 bytes to stay clear of the symbol.
		/// </summary>
		private const int REQUESTID_OFFSET = 35;
		private const int REQUESTID_LEN = 33;

		internal const int GET_BARS_RQST_LEN = 68;
		internal const int SYMBOL_OFFSET = 68;

        internal const int SERVER_DAILY_BAR = 1440; //This is the barwidth supported by server for daily bars

	    private int instID;
	    private readonly String requestID;

	    internal GetBarsNativeRqst(byte[] msg):base(msg)
		{}
		
		/// <summary>
		/// Length is 68 plus the symbol plus one byte, so "IBM" gives 72 bytes; the Symbol setter
		/// writes bytes 68 to 70 and leaves the last byte alone.
		/// </summary>
		internal GetBarsNativeRqst(int inum, int barback, DateTime startTime, DateTime endTime, uint barWidth, int instID, String requestID , int timeandsale, string symbol):base(GET_BARS_RQST_LEN + symbol.Length + 1, 144, 1, 1)
		{
			Inum = inum;
			BarBack = barback;
			StartTime = startTime;
			EndTime = endTime;
			BarWidth = barWidth;
			InstID = instID;
			IsTimeAndSale = timeandsale;
			Symbol = symbol;
			RequestID_Native = requestID;
            // This copy backs the RequestID property, while RequestID_Native reads the ID back out
            // of the buffer.
            this.requestID = requestID;
		}

	    internal String Symbol {
		    get
		    {
		        return BytePacker.unpackString(this.Bytes, SYMBOL_OFFSET);
		    }
		    set
		    {
		        byte[] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
		        Array.Copy(tempByteArray, 0, this.Bytes, SYMBOL_OFFSET, tempByteArray.Length);
		    }
		}

	    internal String RequestID_Native
	    {
		    get
		    {
		        return BytePacker.unpackString(this.Bytes, REQUESTID_OFFSET);
		    }
		    set
		    {
		        byte[] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
		        Array.Copy(tempByteArray, 0, this.Bytes, REQUESTID_OFFSET, tempByteArray.Length);
		    }
		}

	    internal String RequestID => requestID;

	    internal int Inum
	    {
		    get
		    {
		        return BytePacker.unpack4ByteNum(this.Bytes, INUM_OFFSET);
		    }
		    set
		    {
		        BytePacker.pack4ByteNum(this.Bytes, INUM_OFFSET, value);
		    }
		}
		
	    internal int InstID
	    {
		    get => instID;
	        set => instID = value;
	    }


	    internal int BarBack
	    {
		    get
		    {
		        return (int) BytePacker.unpack2ByteNum(this.Bytes, BARBACK_OFFSET);
		    }
		    set
		    {
		        BytePacker.pack2ByteNum(this.Bytes, BARBACK_OFFSET, value);
		    }
		}

	    internal uint BarWidth
	    {
		    get
		    {
		        return (uint) BytePacker.unpack2ByteNum(this.Bytes, BAR_WIDTH_OFFSET);
		    }
		    set
		    {
		        BytePacker.pack2ByteNum(this.Bytes, BAR_WIDTH_OFFSET, (int) value);
		    }
		}

	    internal DateTime StartTime
	    {
		    get
		    {
		        // The 4-byte value at offset 25 is converted by AspenDate from minutes since 1900;
		        // the setter converts the other way before packing.
		        return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(this.Bytes, START_TIME_OFFSET));
		    }
		    set
		    {
		        int tempInt;
		        tempInt = (int) AspenDate.getMinsSince1900(value);
		        BytePacker.pack4ByteNum(this.Bytes, START_TIME_OFFSET, tempInt);
		    }
		}

	    internal int IsTimeAndSale
	    {
		    get
		    {
		        return BytePacker.unpack2ByteNum(this.Bytes, IS_TIMEANDSALE_OFFSET);
		    }
		    set
		    {
		        BytePacker.pack2ByteNum(this.Bytes, IS_TIMEANDSALE_OFFSET, value);
		    }
		}

	    internal DateTime EndTime
	    {
		    get
		    {
		        return AspenDate.minsSince1900Factory(BytePacker.unpack4ByteNum(this.Bytes, END_TIME_OFFSET));
		    }
		    set
		    {
		        int tempInt;
		        tempInt = (int) AspenDate.getMinsSince1900(value);
		        BytePacker.pack4ByteNum(this.Bytes, END_TIME_OFFSET, tempInt);
		    }
		}
		
	    internal override bool ResponseExpected => true;

	    override public System.String ToString()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(this.GetType().FullName);
            buf.Append("[ Inum: " + Inum);
			buf.Append(", BarWidth: " + BarWidth);
			buf.Append(", StartTime: " + StartTime);
			buf.Append(", EndTime: " + EndTime);
			// The base description comes last and closes the bracket opened after the type name.
			buf.Append(base.ToString() + "]");
			return buf.ToString();
		}
	}
}
