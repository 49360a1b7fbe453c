using System;

namespace SelreVel.Core.API.BarCaches
{
    /// <summary>
    /// The extension of the bate of a tick as the quote fields show it (the twin of 001's tick has it).
    /// </summary>
    public partial class TimeAndSalesTick
    {
        /// <summary>"B" for a tick on the buy side, "S" on the sell side, else the extension's name ("" for none).</summary>
        public string FormatBateEx()
        {
            if ((bate.MyBateExtension & Util.AspenBate.BateExtension.BUYSIDE) != 0)
                return "B";
            if ((bate.MyBateExtension & Util.AspenBate.BateExtension.SELLSIDE) != 0)
                return "S";
            if (bate.MyBateExtension == Util.AspenBate.BateExtension.NONE)
                return "";
            return bate.MyBateExtension.ToString();
        }
    }
}
