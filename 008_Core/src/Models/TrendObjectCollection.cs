/*
 * Serializes a collection of TrendObject, finding its known types by reflection. On the first
 * request, every type in TrendObject's assembly that is assignable to TrendObject is cached. Each
 * call then returns a new array built from that cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[CollectionDataContract]
	[KnownType("GetKnownTypes")]
	public class TrendObjectCollection : Collection<TrendObject>
	{
		private static List<Type> _knownTypes;

		public static Type[] GetKnownTypes()
		{
			if (_knownTypes == null)
			{
				EnumerateTypes();
			}
			return _knownTypes.ToArray();
		}

		private static void EnumerateTypes()
		{
			_knownTypes = new List<Type>();
			Type t = typeof(TrendObject);
			Type[] tl = t.Assembly.GetTypes();
			foreach (Type ct in tl)
			{
				if (t.IsAssignableFrom(ct))
					_knownTypes.Add(ct);
			}
		}
	}
}
