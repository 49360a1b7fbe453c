using System;

namespace SelreVel.Core.API.GlobalEvent
{
    /// <summary>The server's time, as a time notice or the server information gave it.</summary>
    public class ServerTimeEventArgs : EventArgs
    {
        private readonly DateTime serverTime;

        public ServerTimeEventArgs(DateTime serverTime)
        {
            this.serverTime = serverTime;
        }

        public DateTime ServerTime
        {
            get { return serverTime; }
        }
    }
}
