namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>Notice that the server's clock was set.</summary>
	internal class TimeSetNotice : BaseServerNotice
	{
		internal TimeSetNotice (byte [] msg) : base (msg)
		{
		}
	}
}
