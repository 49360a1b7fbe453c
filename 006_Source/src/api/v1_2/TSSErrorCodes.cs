namespace SQLiteEntity.api.v1_2
{
	/// <summary>
	/// TSS error codes by the names of the TSS api 1.2.
	/// </summary>
	public static class TSSErrorCodes
	{
		/// <summary>
		/// Maps the api 1.2 name onto TSSErrCode.NO_DATA, so both names compare equal.
		/// </summary>
		public const TSSErrCode NoDataError = TSSErrCode.NO_DATA;
	}
}
