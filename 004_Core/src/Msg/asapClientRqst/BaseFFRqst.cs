/*
 * A client synch request with no payload layout of its own; it adds only a RequestID, which is
 * kept in the object and never written into the message bytes.
 */
namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary>A request for fixed-format (FF) page data.</summary>
	internal class BaseFFRqst : BaseClientSynchRqst
	{
		private string requestID;

		internal BaseFFRqst (byte [] msg) : base (msg)
		{
		}

		internal BaseFFRqst (int len, byte service) : base (len, service)
		{
		}

		internal string RequestID {
			get { return requestID; }
			set { requestID = value; }
		}
	}
}
