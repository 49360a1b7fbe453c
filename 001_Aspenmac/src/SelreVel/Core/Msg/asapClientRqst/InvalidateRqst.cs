/*
 * Fixed 17-byte request with code 2, a QData byte fixed at zero and the caller's sequence number.
 */
namespace SelreVel.Core.Msg.asapClientRqst 
{
    internal class InvalidateRqst : BaseClientSynchRqst
    {
        private const byte MY_QDATA = 0;

	internal InvalidateRqst(byte[] msg) : base(msg) {}

        internal InvalidateRqst(int seqNum) : base(17, (byte)2, MY_QDATA, seqNum)
        {
        }
    }

}
