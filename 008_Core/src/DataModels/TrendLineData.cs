/*
 * Flat record of one line segment, used by TrendViewModel to store segments in TrendObjectData and
 * to rebuild them. Dispose only empties the Properties dictionary and sets it to null.
 */
using System;
using System.Collections.Generic;

namespace SelreVel.TrendLines.DataModels
{
	public class TrendLineData : IDisposable
	{
		public TrendLineData()
		{
			// Index 0 holds the start point and index 1 the end point for Price, Time and Ext.
			// Time is in milliseconds since the Unix epoch, and Ext is 1 for an extended end.
			Price = new double[2];
			Time = new double[2];
			Ext = new int[2];
			Properties = new Dictionary<string, object>();
		}

		public int Type { get; set; }
		public double[] Price { get; set; }
		public double[] Time { get; set; }
		public int[] Ext { get; set; }
		public string Color { get; set; }
		public int Width { get; set; }
		public string Label { get; set; }
		public double Value { get; set; }
		public double Opacity { get; set; }
		public bool Visible { get; set; }
		public bool Baseline { get; set; }
		public Dictionary<string, object> Properties { get; set; }

		public void Dispose()
		{
			if (Properties != null)
			{
				Properties.Clear();
				Properties = null;
			}
		}
	}
}
