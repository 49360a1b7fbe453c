/*
 * Container that groups TrendObjectData entries under one identifier.
 */
using System.Collections.Generic;
using SelreVel.Windows.Media;

namespace SelreVel.TrendLines.DataModels
{
	public class TrendData
	{
		public TrendData()
		{
			// Objects starts empty rather than null, so GetTrendData can Add to it directly; ID is
			// never set there.
			Objects = new List<TrendObjectData>();
		}

		public string ID { get; set; }
		public IList<TrendObjectData> Objects { get; set; }
	}
}
