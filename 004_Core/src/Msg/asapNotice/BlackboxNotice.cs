using System.Text;
using SelreVel.Core.Util;

namespace SelreVel.Core.Msg.asapNotice
{
	/// <summary>
	/// Notice of a blackbox service sent by the server unasked: the type of service at 17, its data (UTF-8) from 18.
	/// </summary>
	internal class BlackboxNotice : BaseServerNotice
	{
		internal const int TYPE_SERVICE_OFFSET = 17;
		internal const int DATA_OFFSET = 18;

		internal BlackboxNotice (byte [] msg) : base (msg)
		{
		}

		internal BlackboxNotice (string data, int typeOfService) : base (DATA_OFFSET + Encoding.UTF8.GetByteCount (data))
		{
			NoticeType = Notice.BLACK_BOX_NOTICE;
			Bytes [TYPE_SERVICE_OFFSET] = (byte) typeOfService;
			Encoding.UTF8.GetBytes (data, 0, data.Length, Bytes, DATA_OFFSET);
		}

		internal int Type_Service {
			get { return Bytes [TYPE_SERVICE_OFFSET]; }
		}

		internal string Data {
			get { return Encoding.UTF8.GetString (Bytes, DATA_OFFSET, Bytes.Length - DATA_OFFSET); }
		}

		public override string ToString ()
		{
			return "BlackboxNotice [type " + Type_Service + ", " + Data + "]";
		}
	}
}
