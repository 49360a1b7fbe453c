
namespace mellaRex
{
	//////////////////////////////////////////////////////////////////////////
	//
	// Number defining type of time series
	//
	//////////////////////////////////////////////////////////////////////////
	class INumTypeOfTimeSeries
	{
		// TE.BarWidth
		//
		// 0 Tick
		// 1 OneMinute
		// 2 XMinute
		// 3 IntraDay
		// 4 Daily
		// 5 Weekly
		// 6 Monthly
		// 7 Quarter
		// 8 Year
		//////////////////////////////////////////////////////////////////////////

		public enum BarWidth
		{
			/// <summary>
			/// Values count up from 0 in this order and match the list above; inserting or
			/// reordering shifts every value after it.
			/// </summary>
			Tick, 
			OneMinute, 
			XMinute, 
			IntraDay, 
			Daily,
			Weekly,
			Monthly,
			Quarter, 
			Year
		};
	};
}
