/*
 * Defines axis mark kinds as combinable bit flags, and the available price scale types.
 */
using System;

namespace SelreVel.Charts.Models
{
    [Flags]
    public enum AxisMarkType : int
    {
        Minor = 1 << 0,
        Major = 1 << 1,
        Grid = 1 << 2,
        Arrow = 1 << 3,
    }

    public enum ScaleType
    {
        Normal = 0,
        Log = 1,
        Percent = 2
    }
}
