/*
 * Builds a request message with code 145 whose buffer holds a one-byte service type at offset 17,
 * followed by a UTF-8 service name from offset 18 to the end. The constructor sizes the buffer to
 * fit the name exactly, and the Service getter reads everything past offset 18 back through
 * getResponseData. The request ID is kept in a field beside the buffer, not inside it.
 */
using System;
using System.Text;
using SelreVel.Core.API;

namespace SelreVel.Core.Msg.asapClientRqst
{
	///<summary> Class to process BlackboxRqst on the client side. </summary>
	internal class BlackboxRqst:BaseClientSynchRqst
	{
		internal const int TYPE_SERVICE_OFFSET = 17;
		
		internal const int DATA_OFFSET = 18;
        private string requestID;

	    public BlackboxRqst(byte[] data):base(data)
		{}
		
		
		/// <summary>
		/// Buffer length is 18 plus the UTF-8 byte count of the service, so "ABC" gives a 21-byte
		/// message and the Service setter fills bytes 18 to 20 exactly.
		/// </summary>
		internal BlackboxRqst(string service, int typeOfService):base(DATA_OFFSET + System.Text.Encoding.UTF8.GetBytes(service).Length, 145)
		{
			Service = service;
			Type_Service = typeOfService;
		}
		
		internal string Service
		{
			get
			{
				byte[] data1 = getResponseData(this.Bytes);
				return System.Text.Encoding.UTF8.GetString(data1);
			}
			set
			{
                byte[] tempByteArray = System.Text.Encoding.UTF8.GetBytes(value);
                Array.Copy(tempByteArray, 0, this.Bytes, DATA_OFFSET, tempByteArray.Length);
            }
		}
		
		internal int Type_Service
		{
			get
			{
				return (int) this.Bytes[TYPE_SERVICE_OFFSET];
			}
			set
			{
				// The cast keeps only the low byte, so 300 is stored and read back as 44.
				this.Bytes[TYPE_SERVICE_OFFSET] = (byte) value;
			}
		}

        internal string RequestID
        {
            get { return requestID; }
            set { requestID = value; }
        }
        override public System.String ToString()
		{
			return "BlackboxRqst Sym:"+ Service;
		}

		private byte[] getResponseData(byte[] responseData)
		{
			// When no bytes follow offset 18, the argument array is returned as it was passed, so
			// Service then decodes whatever that array holds.
			int responseLen = Bytes.Length - DATA_OFFSET;
			if (responseLen > 0)
			{
				responseData = new byte[responseLen];
				for (int count = 0; count < responseLen; ++count)
				{
					responseData[count] = Bytes[DATA_OFFSET + count];
				}
			}
			return responseData;
		}

	    private string GetThaiString(byte[] b)
	    {
	        StringBuilder buf = new StringBuilder();
	        // Each input byte selects one table entry, and the entries are appended in order.
	        for (int x = 0; x <= b.GetUpperBound(0); x++)
	            buf.Append(SelreVel.ThaiCharacter.Silverlight.ThaiCharacter.ThaiCharacterTable[(int)b[x]]);

            return buf.ToString();
	    }
        protected byte[] GetBytesFromThaiString(string str)
	{
        byte[] b;
        string th = null;

        b = new byte[str.Length];
        for (int x = 0; x < str.Length; x++)
        {
            th = str.Substring(x, 1);
            // Searches all 256 table slots in order and the first matching slot wins; a character
            // with no match leaves its byte at 0.
            for (int y = 0; y <= 0xff; y++)
                if (String.Compare(SelreVel.ThaiCharacter.Silverlight.ThaiCharacter.ThaiCharacterTable[y], th) == 0)
                {
                    b[x] = (byte) y;
                    break;
                }
        }

        return b;
    }
        private byte[] packVarLengthString(string value, int offset)
	{
	    return GetBytesFromThaiString(value);
	}
	}
}
