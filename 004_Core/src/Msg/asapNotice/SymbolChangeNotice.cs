namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>Notice that a symbol of an instrument changed (the inum at 17, the new symbol after it).</summary>
	internal class SymbolChangeNotice : BaseServerNotice
	{
		internal SymbolChangeNotice (byte [] msg) : base (msg)
		{
		}
	}
}
