/*
 * Builds a code-17 quote-macros request: three 2-byte settings at offsets 17, 19 and 21, then an
 * ASCII macro symbol from offset 23. Each property reads or writes the shared Bytes buffer
 * directly. The string constructor resets all three settings before storing the symbol, and the
 * request always reports that it expects a response.
 */
using System;

namespace SelreVel.Core.Msg.asapClientRqst {
    /// <summary> Quotemacros Client Request 
    /// </summary>
    internal class QMacrosRqst:BaseClientSynchRqst {
        private const int ALLSYM_OFFSET = 17;
        private const int OPTLIST_OFFSET = 19;
        private const int SORTMODE_OFFSET = 21;
        private const int MACRO_OFFSET = 23;

        internal QMacrosRqst(byte[] msg):base(msg) {
        }

        /// <summary>
        /// Length is 40 plus the symbol plus one, so "IBM" gives 44 bytes with the symbol in bytes
        /// 23 to 25; the setters leave the bytes after it untouched.
        /// </summary>
        internal QMacrosRqst(String symbol) : base(40 + symbol.Length + 1, (byte) 17) {
            AllSym = 0;
            OptList = false;
            SortMode = 0;
            MacroSymbol = symbol;
        }

        internal int AllSym {
            get {
                return SelreVel.Core.Util.BytePacker.unpack2ByteNum(this.Bytes, ALLSYM_OFFSET);
            }
            set {
                SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, ALLSYM_OFFSET, value);
            }
        }

        internal bool OptList {
            get {
                // Any nonzero stored value reads as true, and the setter writes only 1 or 0.
                return SelreVel.Core.Util.BytePacker.unpack2ByteNum(this.Bytes, OPTLIST_OFFSET) != 0;
            }
            set {
                SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, OPTLIST_OFFSET, value?1:0);
            }
        }

        internal int SortMode {
            get {
                return SelreVel.Core.Util.BytePacker.unpack2ByteNum(this.Bytes, SORTMODE_OFFSET);
            }
            set {
                SelreVel.Core.Util.BytePacker.pack2ByteNum(this.Bytes, SORTMODE_OFFSET, value);
            }
        }

        internal String MacroSymbol {
            get {
                return SelreVel.Core.Util.BytePacker.unpackString(this.Bytes, MACRO_OFFSET);
            }
            set {
                byte[] tempByteArray = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
                Array.Copy(tempByteArray, 0, this.Bytes, MACRO_OFFSET, tempByteArray.Length);
            }
        }

        internal override bool ResponseExpected {
            get {
                return true;
            }
        }

        override public System.String ToString() {
            // The base text comes first, with no separator before "QMacrosRqst".
            return base.ToString() + "QMacrosRqst Macro:" + MacroSymbol + " AllSym:" + AllSym + " OptList:" + OptList + " SortMode:" + SortMode;
        }
    }
}
