using System.Runtime.Serialization;
using SelreVel.Core.API.UI;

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
