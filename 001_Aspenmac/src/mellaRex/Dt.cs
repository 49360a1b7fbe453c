using System;

namespace mellaRex
{
    /// <summary>One trading session of a day, its open and close in UTC.</summary>
    public class Dt
    {
        public DateTime open;
        public DateTime close;
    }
}
