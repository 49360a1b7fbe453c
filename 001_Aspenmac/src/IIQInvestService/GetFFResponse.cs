using System;

namespace IIQInvestService
{
    /// <summary>A fixed-format page answering the client's GetFFRequest: its number, time, type (FixFormatTypeModel) and text; ErrorCode the server's error if it failed.</summary>
    public class GetFFResponse : BaseAspenMessage
    {
        public string RequestID;
        public int ErrorCode;
        public string PageNo;
        public DateTime PageCreateTime;
        public string PageType;
        public int PageTypeID;
        public string Data;
    }
}
