using System;

namespace SelreVel.Core.Util
{
    /// <summary>A wrong argument given to the core (a bar width a cache does not know...).</summary>
    public class ArgException : ArgumentException
    {
        public ArgException(string message) : base(message)
        {
        }
    }
}
