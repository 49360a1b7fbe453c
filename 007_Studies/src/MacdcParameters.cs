using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Macdc parameter class
    /// </summary>
    [DataContract]
    public class MacdcParameters : MacdParameters
    {
    }
}
