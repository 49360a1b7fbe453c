/*
 * Keeps a per-instance copy of four default candle-study theme colors, reached through a wrapping
 * indexer, and picks the first one not already in use.
 */
using System;
using System.Collections.Generic;

using SelreVel.Windows.Media;

namespace SelreVel.Charts
{
	public class CandleStudyColors
	{
		//--------------------------------------------------------------------------
		private static ThemeColor[] DefaultSequence = 
		{
			ThemeColor.BarBlue,
			ThemeColor.BarOrange,
			ThemeColor.BarPurple,
			ThemeColor.BarPink
		}; 

		//--------------------------------------------------------------------------
		public CandleStudyColors()
		{
			sequence = new List<ThemeColor>(4);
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
				// Index 5 with four colors gives 5 % 4 = 1, BarOrange; a negative index or an
				// empty list returns BarBlue instead.
				if(index >= 0 && sequence.Count > 0)
				{
					index = index % sequence.Count;
					return sequence[index];
				}
				return ThemeColor.BarBlue;
			}
		    set
			{
			    // Writes wrap the same way, so setting index 4 replaces slot 0; a negative index
			    // changes nothing.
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

		/// <summary>
		/// Scans the sequence in order and returns the first color absent from usedColor; when
		/// every color is already used it returns originColor unchanged.
		/// </summary>
		public ThemeColor GetNextColor(List<ThemeColor> usedColor, ThemeColor originColor)
		{
			var nextColor = originColor;
			foreach (var color in sequence)
			{
				if (!usedColor.Contains(color))
				{
					nextColor = color;
					break;
				}
			}
			return nextColor;
		}
		//--------------------------------------------------------------------------

		List<ThemeColor> sequence;
	}
}
