using System;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// How a price-unit bar (point and figure, Renko, Kagi, line break) changed with a new price: a new bar,
    /// some of its prices, its direction; NO_CHANGE when the price moved less than a box, ERROR when it can't be used.
    /// </summary>
    [Flags]
    public enum ChangedVals
    {
        ERROR = -1,
        NO_CHANGE = 0,
        NEW_BAR_ADDED = 1,
        HIGH_CHANGED = 2,
        LOW_CHANGED = 4,
        OPEN_CHANGED = 8,
        CLOSE_CHANGED = 16,
        DIRECTION_CHANGED = 32
    }
}
