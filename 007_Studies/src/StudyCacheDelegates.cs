namespace SelreVel.Studies
{
	/// <summary>
	/// Asks the chart to start watching another symbol's series that a study needs (StudyCache.StartWatchingTSSExtraSymbol).
	/// </summary>
	public delegate void DelegateTSSExtraSymbol(Study study, string symbol, StudyCache cache);

	/// <summary>
	/// Tells the chart that a study's own cache changed, so that it draws the study again (StudyCache.OnCacheInsideStudyChg).
	/// </summary>
	public delegate void DelegateOnCacheInsideStudyChange(Study study);
}
