/*
 * Keeps a per-instance copy of fourteen default study theme colors and exposes them through an
 * indexer that wraps any non-negative index around the list.
 */
using System;
using System.Collections.Generic;

using SelreVel.Windows.Media;

namespace SelreVel.Charts
{
	public class StudyColors
	{
		//--------------------------------------------------------------------------
		private static ThemeColor[] DefaultSequence = 
		{
			ThemeColor.BarBlue,
			ThemeColor.BarGreen,
			ThemeColor.BarRed,
			ThemeColor.BarOrange,
			ThemeColor.BarPurple,
			ThemeColor.BarPink,
			
			ThemeColor.BarOrangeLight,
			ThemeColor.BarGreenLight,
			ThemeColor.BarPinkLight,
			ThemeColor.BarTealLight,
			ThemeColor.BarRedLight,
			ThemeColor.BarPurpleLight,
			
			ThemeColor.BarTealDark,
			ThemeColor.BarMaroon
		}; 

		//--------------------------------------------------------------------------
		public StudyColors()
		{
			// The list comes from its field initializer, which runs before this constructor body,
			// so AddRange has a list to fill.
			sequence.AddRange(DefaultSequence);
		}
		
		//--------------------------------------------------------------------------
		/// <summary>
		/// Get and set Color Sequence
		/// </summary>
		/// <param name="index">Index Position</param>
		/// <returns>ThemeColor</returns>
		public ThemeColor this[ int index ]
		{
			get
			{
				// Index 15 gives 15 % 14 = 1, BarGreen; a negative index or an empty list returns
				// BarBlue instead.
				if(index >= 0 && sequence.Count > 0)
				{
					index = index % sequence.Count;
					return sequence[index];
				}
				return ThemeColor.BarBlue;
			}
		    set
			{
			    // Writes wrap the same way; a negative index changes nothing.
			    if(index >= 0 && sequence.Count > 0)
				{
					index = index % sequence.Count;
					sequence[index] = value;
				}
			}
		}
		
		//--------------------------------------------------------------------------
		public int Count
		{
			get
			{
				return sequence.Count;
			}
		}
		
		//--------------------------------------------------------------------------

		List<ThemeColor> sequence = new List<ThemeColor>(14);
	}
}
