using System;
using SelreVel.Core.API.Main;

namespace SelreVel.Core.API.TimeServices
{
    /// <summary>
    /// The server's clock as the client keeps it: UTC now, moved by the difference to the server's time
    /// (the server time notices, and the times of new ticks that are ahead of the local clock).
    /// </summary>
    public class TimeKeeper
    {
        private readonly CoreMain coreMain;
        private long deltaTicks;

        internal TimeKeeper(CoreMain coreMain)
        {
            this.coreMain = coreMain;
        }

        internal void Init()
        {
            deltaTicks = 0;
        }

        /// <summary>The server's time now, in UTC.</summary>
        public DateTime UtcNow
        {
            get { return DateTime.UtcNow.AddTicks(deltaTicks); }
        }

        /// <summary>The difference between the server's clock and the local one.</summary>
        public TimeSpan Delta
        {
            get { return new TimeSpan(deltaTicks); }
        }

        /// <summary>
        /// Takes a server time (UTC): always when forced (a time notice), otherwise only when it is ahead of
        /// the clock (a tick cannot come from the future).
        /// </summary>
        public void SetDelta(DateTime serverUtc, bool force)
        {
            if (serverUtc == DateTime.MinValue || serverUtc == DateTime.MaxValue)
                return;
            if (force || serverUtc > UtcNow)
                deltaTicks = serverUtc.Ticks - DateTime.UtcNow.Ticks;
        }
    }
}
