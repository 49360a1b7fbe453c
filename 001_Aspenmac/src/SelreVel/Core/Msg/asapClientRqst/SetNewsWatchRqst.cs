/*
 * Builds a 17-byte code-20 request that carries its on/off switch in the base QData field as 1 or
 * 0. Any nonzero QData reads as enabled.
 */
using System;

namespace SelreVel.Core.Msg.asapClientRqst
{
	/// <summary> Class to enable and disable news watch from the client side  
	/// </summary>
	internal class SetNewsWatchRqst:BaseClientSynchRqst
	{
		internal SetNewsWatchRqst(byte[] msg):base(msg)
		{
		}

        internal SetNewsWatchRqst(bool enable) : base(17, 20)
        {
            Enabled = enable;
        }

        internal bool Enabled
        {
            get
            {
                return QData != 0 ? true : false;
            }
            set
            {
                this.QData = value?1:0;
            }
        }

        public override System.String ToDebugString()
        {
            return base.ToString() + " Enabled:" + Enabled;
        }
    }
}
