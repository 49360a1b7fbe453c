using System;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// A symbol as a key: symbols match without regard to case, but a quoted symbol ("...") or one
    /// written in mixed case is taken as it stands.
    /// </summary>
    public sealed class AspenSymbol : IEquatable<AspenSymbol>
    {
        private readonly string symbol;
        private readonly string key;

        public AspenSymbol(string symbol)
        {
            this.symbol = symbol ?? String.Empty;
            this.key = (IsQuoted(this.symbol) || IsMixedCase(this.symbol)) ? this.symbol : this.symbol.ToUpperInvariant();
        }

        public string Symbol
        {
            get { return symbol; }
        }

        /// <summary>True for a symbol between double quotes.</summary>
        public static bool IsQuoted(string symbol)
        {
            return symbol != null && symbol.Length >= 2 && symbol[0] == '"' && symbol[symbol.Length - 1] == '"';
        }

        /// <summary>True for a symbol with both upper and lower case letters.</summary>
        public static bool IsMixedCase(string symbol)
        {
            if (symbol == null)
                return false;
            bool upper = false, lower = false;
            foreach (char c in symbol)
            {
                upper |= Char.IsUpper(c);
                lower |= Char.IsLower(c);
            }
            return upper && lower;
        }

        public bool Equals(AspenSymbol other)
        {
            return other != null && other.key == key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AspenSymbol);
        }

        public override int GetHashCode()
        {
            return key.GetHashCode();
        }

        public override string ToString()
        {
            return symbol;
        }
    }
}
