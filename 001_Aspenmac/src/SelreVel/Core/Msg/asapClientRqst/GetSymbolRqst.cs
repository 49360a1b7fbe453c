/*
 * Looks up one symbol with code 16 by writing its ASCII text at offset 17, in a message sized to
 * the symbol plus one byte. The symbol is upper-cased unless it is quoted or mixed case.
 */
using System;
using SelreVel.Core.API.Util;
using SelreVel.Core.Util;
using System.Text;

namespace SelreVel.Core.Msg.asapClientRqst
{
	internal class GetSymbolRqst : BaseClientSynchRqst {
		internal const int SYMBOL_OFFSET = 17;
		private int instId;
		public bool IsSendResponseToClient = false;
		public String requestID;
		
		public GetSymbolRqst(byte[] data) : base(data) { }

		internal GetSymbolRqst(String symbol, int instId, bool isSendResponseToClient, String rqstID) : base(17 + symbol.Length + 1, (byte)16) {
			if (AspenSymbol.IsQuoted(symbol) == false && AspenSymbol.IsMixedCase(symbol) == false) {
				symbol = symbol.ToUpper();
			}
			Symbol = symbol;
			IsSendResponseToClient = isSendResponseToClient;
			this.instId = instId;
			requestID = rqstID;
		}

		internal String Symbol {
			get { return BytePacker.unpackString(Bytes, SYMBOL_OFFSET); }
			set {
				// Encoding.ASCII turns non-ASCII characters into '?'. Array.Copy throws if a value
				// set later is longer than the space sized in the constructor.
				byte[] strBytes = Encoding.ASCII.GetBytes(value.ToCharArray());
				Array.Copy(strBytes, 0, Bytes, SYMBOL_OFFSET, strBytes.Length);
			}
		}

		internal int InstId {
			get { return instId; }
		}
		internal String RequestID {
			get { return requestID; }
		}
		public override string ToString() {
			return "GetSymbolRqst Sym:" + Symbol + ", InstId:" + InstId;
		}
	}
}
