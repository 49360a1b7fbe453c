/*
 * Wraps raw Thai news bytes in a code-97 request. The payload is copied verbatim after offset 17
 * and also parsed once into a TQNewsMessageBase, whose message type decides whether a reply is
 * expected. The handler is stored by ID and looked up again on each access.
 */
using System;
using System.Text;
using SelreVel.Core.API.ThaiNews;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary> Class to process Thai News requests on the client side. </summary>
	internal sealed class ThaiNewsRqst:BaseClientSynchRqst
	{
		private const int DATA_OFFSET = 17;
        private readonly int handlerID;
        private TQNewsMessageBase msg;
			
		/// <summary>
		/// Length is 17 + data.Length, so 10 payload bytes give a 27-byte message.
		/// </summary>
		internal ThaiNewsRqst(byte[] data, int mySeqNum, ThaiNewsHandler tnHandler):base(DATA_OFFSET + data.Length, 97, (byte) 0, mySeqNum)
		{
            msg = TQNewsMessageBase.factory(data, false);
            for (int count = 0; count < data.Length; count++)
			{
				Bytes[DATA_OFFSET + count] = data[count];
			}
			// Only the ID is kept, so the ThaiNewsHandler property resolves the handler afresh
			// each time.
			handlerID = tnHandler.ID;
		}

        internal ThaiNewsHandler ThaiNewsHandler 
        {
            get {
                return ThaiNewsHandler.GetNewsMessageHandler(this.handlerID);
            }
        }

	    internal TQNewsMessageBase TQMsg {
	        get {
	            return msg;
	        }
	    }

	    internal override bool ResponseExpected
        {
			// Message type 5 is the only type that expects no response.
			get { return (TQMsg.getMessageType() != 5); }
		}
		
		public int MessageType
        {
			get { return TQMsg.getMessageType(); }
		}
		
		override public System.String ToString()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(this.GetType().FullName);
            buf.Append(base.ToString() + "]");
			return buf.ToString();
		}
	}
}
