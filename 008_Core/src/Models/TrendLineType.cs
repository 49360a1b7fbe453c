/*
 * Two-way registry between numeric segment ids and segment classes. TrendViewModel uses it to
 * store a segment's class as TrendLineData.Type and to rebuild the segment later. Each static
 * Factory field adds one pair to both dictionaries when the class is initialized.
 */
using System;
using System.Collections.Generic;

namespace SelreVel.TrendLines.Models
{
	public class TrendLineType
	{
		/// <summary>
		/// These must stay above the Factory fields because static initializers run in text order;
		/// declared later, they would still be null when Factory adds to them, and type
		/// initialization would fail.
		/// </summary>
		private static Dictionary<int, Type> idToType = new Dictionary<int, Type>();
		private static Dictionary<Type, int> typeToID = new Dictionary<Type, int>();

		// NOTE: These values need to stay positive to accomodate other storage strategies that use positive numbers
		public static int LINE = 0;
		public static int RANGE_LINE = 1;
		public static int ARC = 2;
		public static int RANGE_ARC = 3;
		public static int FORKRANGE_LINE = 4;

		private TrendLineType(int id, Type type)
		{
			this.ID = id;
			this.Type = type;
		}

		public int ID { get; private set; }

		public Type Type { get; private set; }

		/// <summary>
		/// Dictionary.Add throws on a repeated id or class, so each id and each class can be
		/// registered only once.
		/// </summary>
		private static TrendLineType Factory(int id, Type type)
		{
			var result = new TrendLineType(id, type);
			idToType.Add(id, type);
			typeToID.Add(type, id);
			return result;
		}

		/// <summary>
		/// Looks up the exact class. It returns -1 for any unregistered class, including a subclass
		/// of a registered one.
		/// </summary>
		public static int GetID(Type type)
		{
			int id;
			if (typeToID.TryGetValue(type, out id)) return id;
			return -1;
		}

		/// <summary>
		/// Returns null for an unknown id; ConvertToTrendObject skips lines with such ids.
		/// </summary>
		public static Type GetType(int id)
		{
			Type type;
			if (idToType.TryGetValue(id, out type)) return type;
			return null;
		}

		public static TrendLineType Line = Factory(TrendLineType.LINE, typeof(TrendLineSegment));
		public static TrendLineType RangeLine = Factory(TrendLineType.RANGE_LINE, typeof(RangeLineSegment));
		public static TrendLineType Arc = Factory(TrendLineType.ARC, typeof(TrendArcSegment));
		public static TrendLineType RangeArc = Factory(TrendLineType.RANGE_ARC, typeof(RangeArcSegment));
		public static TrendLineType ForkRangeLine = Factory(TrendLineType.FORKRANGE_LINE, typeof(ForkRangeLineSegment));
	}
}
