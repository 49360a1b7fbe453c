namespace SQLiteEntity
{
	/// <summary>
	/// What a DbBatch or DbMapBatch does with an enqueued item.
	/// </summary>
	public enum BatchState
	{
		/// <summary>
		/// Add is 0, the value of a new DbBatchContext.
		/// </summary>
		Add,
		Update,
		Remove,
		Delete,
		Execute
	}

	/// <summary>
	/// Bar type of a GetBars request: the values of the core's BarWidthVal.BarWidthType.
	/// </summary>
	public enum DbBarType
	{
		MINUTE = 1,
		/// <summary>
		/// Values after DAILY follow on from 3: WEEKLY 4, MONTHLY 5, QUARTERLY 6, YEARLY 7. Value 2
		/// has no member.
		/// </summary>
		DAILY = 3,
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
