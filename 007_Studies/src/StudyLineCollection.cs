/*
 * Holds the lines of a study in display order and serializes them as a collection; the KnownType
 * attributes let the data contract serializer round-trip the listed derived line types. Clone and
 * Copy differ in the same way as their StudyLine counterparts: Clone shares each line's model,
 * while Copy duplicates it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelreVel.Collections.ObjectModel;

namespace SelreVel.Studies
{
	[CollectionDataContract]
	[KnownType(typeof(HorizontalLine))]
	[KnownType(typeof(DirectionLine))]
	[KnownType(typeof(TicLine))]
	[KnownType(typeof(TextLine))]
	public class StudyLineCollection : ExpandableCollection<StudyLine>
	{
		public StudyLineCollection() {}
		public StudyLineCollection(IList<StudyLine> list) : base(list) {}

		public void AddRange(params StudyLine[] lines)
		{
			if(lines == null)
			{
				throw new ArgumentNullException();
			}

			for(int i = 0; i < lines.Length; i ++)
			{
				Add(lines[i]);
			}
		}

		public StudyLineCollection Clone()
		{
			StudyLineCollection collection = new StudyLineCollection();

			foreach(StudyLine line in Items)
			{
				collection.Add(line.Clone());
			}

			return collection;
		}

		public StudyLineCollection Copy()
		{
			StudyLineCollection collection = new StudyLineCollection();

			foreach(StudyLine line in Items)
			{
				collection.Add(line.Copy());
			}

			return collection;
		}

		public StudyLine NextNonHorizontal(int startingPoint)
		{
			StudyLine nextValidLine = null;

			// Scans forward from startingPoint and stops at the first line that is not a
			// HorizontalLine: for [line, horizontal, line] and a start of 1 it returns index 2,
			// and a start at or past Count yields null.
			for(int i = startingPoint; i < Count && nextValidLine == null; i++)
			{
				if(!(Items[i] is HorizontalLine))
				{
					nextValidLine = Items[i];
				}
			}

			return nextValidLine;
		}
	}
}
