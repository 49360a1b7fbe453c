using System.Collections.Generic;

namespace SelreVel.Windows.Media
{
	/// <summary>
	/// The dash pattern of a line: lengths of dashes and gaps in line widths, and where the pattern starts.
	/// </summary>
	public class DashStyle
	{
		private IList<double> dashes;

		public DashStyle()
		{
			dashes = new List<double>();
		}

		public DashStyle(IEnumerable<double> dashes, double offset)
		{
			// Copies the given lengths. A null sequence throws.
			this.dashes = new List<double>(dashes);
			Offset = offset;
		}

		public IList<double> Dashes
		{
			get { return dashes; }
			// Null becomes an empty list, so Dashes is never null.
			set { dashes = value ?? new List<double>(); }
		}

		public double Offset { get; set; }
	}

	/// <summary>
	/// The common dash patterns.
	/// </summary>
	public static class DashStyles
	{
		/// <summary>
		/// Shared instances with a mutable Dashes list, so a change here affects every user. Solid
		/// has no dash pattern.
		/// </summary>
		public static readonly DashStyle Solid = new DashStyle();
		public static readonly DashStyle Dash = new DashStyle(new double[] { 2, 2 }, 1);
		public static readonly DashStyle Dot = new DashStyle(new double[] { 0, 2 }, 0);
		public static readonly DashStyle DashDot = new DashStyle(new double[] { 2, 2, 0, 2 }, 1);
	}
}
