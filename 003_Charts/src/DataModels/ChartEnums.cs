using System;

namespace SelreVel.Charts.DataModels
{
    [Flags]
    public enum PriceAxisPositionFlags
    {
        NONE = 0,
        RIGHT = 1,
        LEFT = 2,
    }

    [Flags]
    public enum StudyFlags
    {
        /// <summary>
        /// Indicator is zero, so HasFlag(Indicator) is always true; compare for equality instead.
        /// </summary>
        Indicator = 0,
        Primitive = 0x01,
        Overlay = 0x02,
        NORMAL = Indicator, PRIMITIVE = Primitive, OVERLAY = Overlay
    }

    [Flags]
    public enum StudyTypeFlags
    {
        Normal = 0,
        ExpertAdvisor = 1,
        SubStudy = 2,
        UNKNOWN = Normal, AUTOMATIC = ExpertAdvisor, SUBSTUDY = SubStudy
    }

    public enum SignalFlag
    {
        None = 0,
        Up,
        Down,
        Neutral,
        BUY = Up, SELL = Down, SUSPECT = Neutral
    }

    public enum TextDataTypeFlag
    {
        None = 0,
        Signal = 1,
        MARKERS = Signal
    }

    public enum UpdateFlag
    {
        Full = 0,
        DataUpd,
        DataReplace,
        /// <summary>
        /// NEWBAR is Clear + 1, which is 4, so a member added right after Clear would take that
        /// same value.
        /// </summary>
        Clear,
        // the chart adapter's names: a full image, a data update; a new bar, an instrument's change, a switch of interval or symbol
        FULL = Full, DATA = DataUpd, NEWBAR = Clear + 1, INSTRUMENT, SwitchInterval, SwitchSymbol
    }
}
