/*
 * Holds seasonal chart settings: how many seasons deep, how long a cycle is, and whether seasons
 * are daily, weekly, monthly or yearly. The setters ignore values outside their ranges, and
 * ParseType turns text into a season type by its first letter.
 */
using System;

namespace SelreVel.Charts
{
	public class Seasonal
	{
		private int          depth = 5,      // up to 50
						     cycle = 1;      // up to 1000
		private SeasonalType type  = SeasonalType.Yearly;

		//------------------------------------------------------------------------
		public Seasonal() : this(5, 1, SeasonalType.Yearly)
		{
		}

		//------------------------------------------------------------------------
		public Seasonal(int depth, int cycle, SeasonalType type)
		{
			// Arguments go through the setters, so an out-of-range depth or cycle leaves the field
			// defaults of 5 and 1.
			Depth = depth;
			Cycle = cycle;
			this.type  = type;		
		}
		
		/// <summary>
		/// Number of seasons to look forward
		/// </summary>
		public int Depth
		{
			get
			{
				return depth;
			}
			set
			{
				// Accepts 0 to 50 inclusive; anything else is dropped silently and the old value
				// kept.
				if(depth != value && value >= 0 && value <= 50)
				{
					depth = value;
				}
			}
		}

		/// <summary>
		/// Number of seasons long in interval
		/// </summary>
		public int Cycle
		{
			get
			{
				return cycle;
			}
			set
			{
				if(cycle != value && value > 0 && value <= 1000)
				{
					cycle = value;
				}
			}
		}

		/// <summary>
		/// Daily, Weekly, Monthly, or Yearly seasonals
		/// </summary>
		public SeasonalType Type
		{
			get
			{
				return type;
			}
			set
			{
				if(type != value)
				{
					type = value;
				}
			}
		}
		
		    
		public static SeasonalType ParseType(string str)
		{
			if(str == null) throw new ArgumentNullException();

			SeasonalType seasonalType = SeasonalType.Yearly;
			
			if(str.Length > 0)
			{
				// Only the first character counts, case-insensitively: "weekly" gives Weekly,
				// while an empty string or an unknown letter gives Yearly.
				switch(char.ToUpper(str[0]))
				{
					case 'D':  seasonalType = SeasonalType.Daily;    break;
					case 'W':  seasonalType = SeasonalType.Weekly;   break;
					case 'M':  seasonalType = SeasonalType.Monthly;  break;
					default:   seasonalType = SeasonalType.Yearly;   break;
					case 'A':
					case 'Y':  seasonalType = SeasonalType.Yearly;   break;
				}
			}
			return seasonalType;
		}
	}
}
