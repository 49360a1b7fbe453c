/*
 * Static tables of level values, exposed through read-only properties.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public class RetracementLevels
	{
		/// <summary>
		/// The properties return these arrays themselves, so writing an element changes it for
		/// every later reader.
		/// </summary>
		static double[] _fibonacci = new double[] { 0, 23.6, 38.2, 50, 61.8, 76.4, 100 };
		static double[] _fibonacci2 = new double[] { 38.2, 50, 61.8 };
		/// <summary>
		/// Not in ascending order, because 100 comes last, so callers should not assume the values
		/// are sorted.
		/// </summary>
		static double[] _fibonacciProjections = new double[] { 0, 38.2, 50, 61.8, 138.2, 150, 161.8, 100 };
		static double[] _fibonacciTZ = new double[] { 0, 1, 2, 3, 5, 8, 13, 21, 34, 55, 89 };
		static double[] _thirds = new double[] { 0, 33.33, 66.66, 100 };

		public static double[] Fibonacci {
			get { return _fibonacci; }
		}

		public static double[] Fibonacci2 {
			get { return _fibonacci2; }
		}

		public static double[] FibonacciProjections
		{
			get { return _fibonacciProjections; }
		}

		public static double[] FibonacciTZ
		{
			get { return _fibonacciTZ; }
		}

		public static double[] Thirds {
			get { return _thirds; }
		}
	}
}
