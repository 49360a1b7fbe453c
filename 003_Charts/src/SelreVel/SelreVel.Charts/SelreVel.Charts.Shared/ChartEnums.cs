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
        Indicator = 0,
        Primitive = 0x01,
        Overlay = 0x02
    }

    [Flags]
    public enum StudyTypeFlags
    {
        Normal = 0,
        ExpertAdvisor = 1,
        SubStudy = 2
    }

    public enum SignalFlag
    {
        None = 0,
        Up,
        Down,
        Neutral
    }

    public enum TextDataTypeFlag
    {
        None = 0,
        Signal = 1
    }

    public enum UpdateFlag
    {
        Full = 0,
        DataUpd,
        DataReplace,
        Clear
    }

    public enum SentimentFlag
    {
        Undefined = 0,
        Bearish = 1,
        Neutral = 2,
        Bullish = 3
    }
}
