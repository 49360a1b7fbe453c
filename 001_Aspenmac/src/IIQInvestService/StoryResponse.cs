/*
 * A plain data holder sent to the client as JSON. It repeats a headline's text, display time,
 * symbol, categories and keywords, and adds the story text, the news session, a fixed-font flag
 * and the fields for a downloadable file.
 */
using System;

namespace IIQInvestService
{
    /// <summary>A news story answering the client's StoryRequest (ErrorCode not 0: none, with ErrorDescription).</summary>
    public class StoryResponse : BaseAspenMessage
    {
        public int ErrorCode;
        public string ErrorDescription;
        public int SessionID;
        public int TurnAround;
        public string HeadlineText;
        public DateTime HeadlineDisplayTime;
        public string ProductName;
        public string StoryText;
        public string Symbol;
        public string Categories;
        public string Keywords;
        public string DownloadFileSource;
        public string DownloadFilename;
        public bool IsUseFixedFont;
    }
}
