namespace SelreVel.Core.Msg.asapServerResp {
	using System;
	using System.Text;
	using BytePacker = SelreVel.Core.Util.BytePacker;
	
	/// <summary>
	/// Server response to a Blackbox service request.
	/// </summary>
	internal class BlackboxResp : BaseServerSynchResp {
		
		/// <summary>
		/// Byte 17 holds the service type; the UTF-8 service text runs from byte 18 to the end of
		/// the message.
		/// </summary>
		internal const int TYPE_SERVICE_OFFSET = 17;
		internal const int DATA_OFFSET = 18;
		
		/// <summary>
		/// parses a raw server response to a Header message and valid raw bytes, constructs a BlackboxResp object
		/// </summary>
		/// <param name="data"> raw bytes of the msg </param>
		public BlackboxResp(byte[] data) : base(data) {
		}
		
		/// <summary>
		/// used by DomainServer to format a BlackboxResp response
		/// </summary>
		/// <param name="service">service data</param>
		/// <param name="seqID">seqNum of request being responded to</param>
		/// <param name="lastResp"> lastResp boolean/SignalBits</param>
		/// <param name="typeOfService"> Which type of service requested? 1 = ExtendedQuote, more in the future</param>
		internal BlackboxResp(String service, Int32 seqID, Int32 lastResp, Int32 typeOfService) : base(DATA_OFFSET + (Encoding.UTF8.GetBytes(service).Length), seqID, lastResp) {
			Service = service;
			Type_Service = typeOfService;
		} // end constructor
				
		/// <summary>
		///  return service data
		/// </summary>
		internal String Service {
			get {
				// If nothing follows byte 18, getResponseData hands back the array it was given,
				// which is the whole message here.
				byte[] responseString = getResponseData(this.Bytes);
				return Encoding.UTF8.GetString(responseString);
			}
			set {
				byte[] ba_symbol = Encoding.UTF8.GetBytes(value.ToCharArray());
				System.Array.Copy(ba_symbol, 0, this.Bytes, DATA_OFFSET, ba_symbol.Length);
			}
		}
		
		/// <summary>
		///  basically pulls the last response bit from the reserved lower bits of signal bits
		///  this indicates whether this is the last message being sent, or more symbols are coming)
		///  return
		/// </summary>
		internal bool IsLast {
			get {
				return this.SignalBit;
			}
		}

		internal override bool IsLastResponse {
			get {
				return IsLast;
			}
		}
		
		/// <summary>
		///  type of service requested
		/// </summary>
		internal int Type_Service {
			get {
				return this.Bytes[TYPE_SERVICE_OFFSET];
			}
			set {
				this.Bytes[TYPE_SERVICE_OFFSET] = (byte)value;
			}
		}
		
		public override string ToString() {
			return "BlackboxResp Sym:" + Service;
		}
		
		private byte[] getResponseData(byte[] responseData) {
			int length = this.Bytes.Length - DATA_OFFSET;
			if (length > 0) {
				responseData = new byte[length];
				for (int i = 0; i < length; i++) {
					responseData[i] = this.Bytes[DATA_OFFSET + i];
				}
			}
			return responseData;
		}
		
		/// <summary>
		/// Each byte is mapped through a 256-entry table to a one-char string.
		/// </summary>
		private string GetThaiString(byte[] b) {
			StringBuilder sb = new StringBuilder();
			for (int j = 0; j <= b.GetUpperBound(0); j++) {
				sb.Append(ThaiCharacter.Silverlight.ThaiCharacter.ThaiCharacterTable[b[j]]);
			}
			return sb.ToString();
		}
		
		protected byte[] GetBytesFromThaiString(string str) {
			byte[] b;
			String s = null;
			b = new byte[str.Length];
			for (int i = 0; i < str.Length; i++) {
				s = str.Substring(i, 1);
				// Reverse lookup scans the table in order, and the first match wins. A char with
				// no match leaves its byte at 0.
				for (int j = 0; j <= 255; j++) {
					if (String.Compare(ThaiCharacter.Silverlight.ThaiCharacter.ThaiCharacterTable[j], s, false) == 0) {
						b[i] = (byte)j;
						break;
					}
				}
			}
			return b;
		}
		
		private byte[] packVarLengthString(string value, int offset) {
			return GetBytesFromThaiString(value);
		}
	} // end BlackboxResp class
} // end package
