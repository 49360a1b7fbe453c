/*
 * Lists seasonal periods and the study command categories: indicator, overlay and signal.
 */
namespace SelreVel.Charts
{
	public enum SeasonalType {
		Daily,
		Weekly,
		Monthly,
		Yearly
	}

	public enum StudyCommandTypes
	{
		INDICATOR = 0,
		OVERLAY,
		SIGNAL,
	}

}
