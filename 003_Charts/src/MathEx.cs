/*
 * Rounds a value up or down to a multiple of div, for double, int and long.
 */
namespace SelreVel.Charts
{
	//-----------------------------------------------------------------------
	public class MathEx
	{
		//-----------------------------------------------------------------------
		public static double Ceiling( double n, double div )
		{
			return System.Math.Ceiling( n/div ) * div;
		}
	
		//-----------------------------------------------------------------------
		public static int Ceiling( int n, int div )
		{
			// Ceiling(7, 5): 7 + 4 = 11, 11 / 5 = 2, giving 10; negative n needs no shift because
			// integer division already truncates toward zero, so -7 gives -5.
			if ( n > 0 ) n += div - 1;
			return ( n/div ) * div;
		}

		//-----------------------------------------------------------------------
		public static long Ceiling( long n, long div )
		{
			if ( n > 0 ) n += div - 1;
			return ( n/div ) * div;
		}
	
		//-----------------------------------------------------------------------
		public static double Floor( double n, double div )
		{
			return System.Math.Floor( n/div ) * div;
		}
	
		//-----------------------------------------------------------------------
		public static int Floor( int n, int div )
		{
			// Floor(-7, 5): -7 - 4 = -11, -11 / 5 = -2, giving -10; positive n needs no shift
			// because truncation already rounds it down.
			if ( n < 0 ) n += 1 - div;
			return ( n/div ) * div;
		}
	
		//-----------------------------------------------------------------------
		public static long Floor( long n, long div )
		{
			if ( n < 0 ) n += 1 - div;
			return ( n/div ) * div;
		}
	}
}
