namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>Notice that a server object (a user's saved object) changed.</summary>
	internal class ObjectNotice : BaseServerNotice
	{
		internal ObjectNotice (byte [] msg) : base (msg)
		{
		}
	}
}
