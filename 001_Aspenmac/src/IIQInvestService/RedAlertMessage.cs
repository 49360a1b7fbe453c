namespace IIQInvestService
{
    /// <summary>An alert of the server (AlertNotice) shown to the client: its text, colours, how long, or its erasing.</summary>
    public class RedAlertMessage : BaseAspenMessage
    {
        public int Handle;
        public string Text;
        public int BrushForeGround;
        public int BrushBackGround;
        public int Timeout;
        public bool Erase;
    }
}
