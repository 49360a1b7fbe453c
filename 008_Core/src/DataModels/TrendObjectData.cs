/*
 * One trend object in flat form: its TrendModelType id, its name, its properties and one
 * TrendLineData per segment, in segment order.
 */
using System.Collections.Generic;

namespace SelreVel.TrendLines.DataModels
{
	public class TrendObjectData
	{
		public TrendObjectData()
		{
			Lines = new List<TrendLineData>();
			Properties = new Dictionary<string, object>();
		}

		public int Type { get; set; }
		public IList<TrendLineData> Lines { get; set; }
		public string Name { get; set; }
		public IDictionary<string, object> Properties { get; set; }
	}
}
