namespace SQLiteEntity
{
	/// <summary>
	/// What a DbBatch or DbMapBatch does with an enqueued item.
	/// </summary>
	public enum BatchState
	{
		Add,
		Update,
		Remove,
		Delete,
		Execute
	}

	/// <summary>
	/// Bar type of a GetBars request, as the core's bar width type (minute is 3).
	/// </summary>
	public enum DbBarType
	{
		MINUTE = 3,
		DAILY,
		WEEKLY,
		MONTHLY,
		QUARTERLY,
		YEARLY
	}

	public enum GetBarsUpdateType
	{
		APPEND,
		REPLACE
	}

	/// <summary>
	/// Error code of a TSS response; 0 to 2 carry bars.
	/// </summary>
	public enum TSSErrCode
	{
		SUCCESS = 0,
		NOT_ENOUGH_DATA = 1,
		NO_DATA = 2
	}

	public enum RequestTypeEnum
	{
		BackFwd,
		StartEnd
	}
}
