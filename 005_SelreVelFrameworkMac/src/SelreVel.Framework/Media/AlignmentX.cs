namespace SelreVel.Windows.Media
{
    /// <summary>
    /// Where a chart's time axis places its span: against the right edge, or near the reference bar.
    /// </summary>
    public enum AlignmentX
    {
        Right,
        Near
    }
}
