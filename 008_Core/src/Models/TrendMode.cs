/*
 * Bit flags for segment ends, where Both combines Start and End, plus a two-value rotation
 * direction.
 */
using System;

namespace SelreVel.TrendLines.Models
{
	#region enumeration

	[Flags]
	public enum EndPoints
	{
		None = 0,
		Start = 1,
		End = 2,
		Both = 3
	}
	#endregion


	public enum SweepDirection
	{
		Counterclockwise,
		Clockwise
	}

}
