namespace SelreVel.Core.Msg.asapServerResp
{
	/// <summary>Server response to GetFund: the packed fundamental data of the instrument, from offset 17.</summary>
	internal class GetFundResp : BaseServerSynchResp
	{
		private const int DATA_OFFSET = 17;

		internal GetFundResp (byte [] msg) : base (msg)
		{
		}

		internal byte [] Data {
			get {
				var data = new byte [Bytes.Length - DATA_OFFSET];
				System.Array.Copy (Bytes, DATA_OFFSET, data, 0, data.Length);
				return data;
			}
		}
	}
}
