/*
 * Keeps an ordered list of wrapped trend objects and converts them to and from the flat TrendData,
 * TrendObjectData and TrendLineData form. Incoming data goes through ConvertToTrendObject, which
 * looks up the model class by id, constructs it and writes each line onto its segments. Outgoing
 * data goes through ConvertToTrendData, which flattens each segment in order. Items exposes the
 * live list, so the indexes passed to RemoveItem and UpdateItem refer to its current order.
 */
using System;
using System.Collections.Generic;
using SelreVel.TrendLines.Models;
using SelreVel.TrendLines.DataModels;
using SelreVel.Utilities;

namespace SelreVel.TrendLines.ViewModels
{
	public class TrendViewModel
	{
		List<TrendObjectViewModel> trendObjects = new List<TrendObjectViewModel>();

		public IList<TrendObjectViewModel> Items
		{
			get { return trendObjects; }
		}

		/// <summary>
		/// Only TrendObject instances are wrapped and added; any other TrendModel is ignored
		/// without error.
		/// </summary>
		public void AddItem(TrendModel model)
		{
			if (model is TrendObject)
			{
				var obj = (TrendObject)model;
				trendObjects.Add(new TrendObjectViewModel(obj));
			}
		}

		/// <summary>
		/// Data that does not convert, such as null or an unregistered type id, is dropped without
		/// error.
		/// </summary>
		public void AddItem(TrendObjectData data)
		{
			var obj = ConvertToTrendObject(data);
			if (obj != null) AddItem((TrendModel)obj);
		}

		/// <summary>
		/// Produces one TrendObjectData per item, in list order.
		/// </summary>
		public TrendData GetTrendData()
		{
			var data = new TrendData();
			foreach (var item in trendObjects)
			{
				data.Objects.Add(ConvertToTrendData(item.TrendObject));
			}
			return data;
		}

		/// <summary>
		/// An index outside the list is ignored.
		/// </summary>
		public void RemoveItem(int index)
		{
			if (index >= 0 && index < trendObjects.Count) trendObjects.RemoveAt(index);
		}

		public void RemoveAll()
		{
			trendObjects.Clear();
		}

		/// <summary>
		/// Walks backward so that RemoveAt does not shift entries not yet visited. Only
		/// AutoTrendLines objects, and any subclass of it, are kept.
		/// </summary>
		public void RemoveAllOnExpressionChanged()
		{
			for (int i = trendObjects.Count - 1; i >= 0; i--)
				if (!(trendObjects[i].TrendObject is AutoTrendLines)) trendObjects.RemoveAt(i);
		}

		/// <summary>
		/// Replaces the wrapped model in place, keeping the wrapper and its index. Nothing changes
		/// if the index is out of range or the data does not convert.
		/// </summary>
		public void UpdateItem(int index, TrendObjectData data)
		{
			if (index >= 0 && index < trendObjects.Count)
			{
				var obj = ConvertToTrendObject(data);
				if (obj != null) trendObjects[index].TrendObject = obj;
			}
		}

		public static TrendObjectData ConvertToTrendData(TrendObject model)
		{
			var data = new TrendObjectData();
			// Type becomes -1 when the model's exact class is not registered in TrendModelType.
			data.Type = TrendModelType.GetID(model.GetType());
			data.Name = model.Name;
			// Properties stays null unless the model has at least one entry.
			data.Properties = null;
			if (model.Properties != null && model.Properties.Count > 0)
			{
				data.Properties = model.Properties;
			}

			foreach (var item in model.Segments)
			{
				var ldata = new TrendLineData();
				// Looks up the exact segment class; a class missing from TrendLineType gives -1,
				// and ConvertToTrendObject later skips that line.
				ldata.Type = TrendLineType.GetID(item.GetType());
				ldata.Color = item.Color.ToHexColor();
				ldata.Width = (int)item.LineThickness;
				// Flags are stored as 1 or 0. For Ext, Price and Time, index 0 is the start point
				// and index 1 the end point.
				ldata.Ext[0] = item.IsExtendedStartPoint ? 1 : 0;
				ldata.Ext[1] = item.IsExtendedEndPoint ? 1 : 0;
				ldata.Price[0] = item.StartPoint.Price;
				ldata.Price[1] = item.EndPoint.Price;
				ldata.Time[0] = item.StartPoint.Time.ToTimestamp();
				ldata.Time[1] = item.EndPoint.Time.ToTimestamp();
				ldata.Label = item.Label;
				ldata.Opacity = item.OpacityLevel;
				ldata.Visible = item.IsVisible;
				ldata.Baseline = item.IsBaseline;
				ldata.Properties = item.Properties;

				// Value is filled only for the three range segment kinds; other segments leave it
				// at 0. RangeArcSegment and ForkRangeLineSegment do not derive from
				// RangeLineSegment, so each needs its own check.
				if (item is RangeLineSegment)
				{
					ldata.Value = ((RangeLineSegment)item).Value;
				}
				else if (item is RangeArcSegment)
				{
					ldata.Value = ((RangeArcSegment)(item)).Value;
				}
				else if (item is ForkRangeLineSegment)
				{
					ldata.Value = ((ForkRangeLineSegment)item).Value;
				}
				data.Lines.Add(ldata);
			}
			return data;
		}

		public static TrendObject ConvertToTrendObject(TrendObjectData data)
		{
			if (data == null) return null;
			TrendObject model = null;
			// An unknown id leaves type null, and the method then returns null for the whole
			// object.
			var type = TrendModelType.GetType(data.Type);
			if (type != null && type.IsSubclassOf(typeof(TrendObject))) {
				// The constructor already adds the model's default segments, for example two
				// RangeLineSegments for ChannelLines; the data lines are then written onto those
				// segments by position.
				model = (TrendObject)Activator.CreateInstance(type);
				model.Name = data.Name;
				// The cast succeeds for the Dictionary that TrendObjectData's constructor creates;
				// any other IDictionary implementation throws InvalidCastException.
				if (data.Properties != null) model.Properties = (Dictionary<string, object>)data.Properties;
				for (int i = 0; i < data.Lines.Count; i++)
				{
					var item = data.Lines[i];
					var ltype = TrendLineType.GetType(item.Type);
					// IsSubclassOf is false for the class itself, hence the separate equality
					// test. A line with an unknown id is skipped but still uses up its index i.
					if (ltype != null && (ltype == typeof(TrendLineSegment) || ltype.IsSubclassOf(typeof(TrendLineSegment))))
					{
						TrendLineSegment line;
						// Segment i keeps its constructed class even if item.Type names another.
						// For example, a LINE entry at index 0 of ChannelLines still lands in a
						// RangeLineSegment and gets its Value. Only lines past the default count
						// are created from ltype and appended.
						if (i < model.Segments.Count)
						{
							line = model.Segments[i];
						}
						else
						{
							line = (TrendLineSegment)Activator.CreateInstance(ltype);
							model.Segments.Add(line);
						}
						line.Color = item.Color.ToThemeColor();
						line.LineThickness = item.Width;
						line.StartPoint.Price = item.Price[0];
						line.StartPoint.Time = item.Time[0].ToDateTime();
						line.EndPoint.Price = item.Price[1];
						line.EndPoint.Time = item.Time[1].ToDateTime();
						// Only a stored 1 means extended; any other value reads as not extended.
						line.IsExtendedEndPoint = item.Ext[1] == 1;
						line.IsExtendedStartPoint = item.Ext[0] == 1;
						line.Label = item.Label;
						line.IsVisible = item.Visible;
						line.IsBaseline = item.Baseline;
						line.OpacityLevel = item.Opacity;
						line.Properties = item.Properties;

						// Value is restored according to the segment's actual class, mirroring the
						// checks in ConvertToTrendData.
						if (line is RangeLineSegment)
						{
							((RangeLineSegment)line).Value = item.Value;
						}
						else if (line is RangeArcSegment)
						{
							((RangeArcSegment)(line)).Value = item.Value;
						}
						else if (line is ForkRangeLineSegment)
						{
							((ForkRangeLineSegment)line).Value = item.Value;
						}
					}
				}
			}
			return model;
		}
	}
}
