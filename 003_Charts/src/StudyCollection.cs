using SelreVel.Studies;

namespace SelreVel.Charts
{
	public class StudyCollection : DisplayCollection<Study>
	{
		public StudyCollection()
		{
		}

		public void Add( Study study )
		{
			if ( study.IsPrimitive )            // primitve studies need to 
			{                                   // come before all the others
				int i = 0;
				while ( i < Count && ! this[i].IsPrimitive ) ++i;
				Insert( i, study );
			}
			else
			{
				base.Add( study );
			}
		}

		public void RemoveStudies()
		{
			// Removes from the end backwards, so earlier indices stay valid. Index 0 is kept, and
			// an empty collection does nothing.
			int i = Count;
			while ( --i > 0 ) RemoveAt( i ); // don't remove the first study, which is "price"
		}

		public void RemoveStudies( bool overlay )
		{
			// For overlays the scan includes index 0. It runs backwards so RemoveAt never shifts
			// unvisited items.
			int i = overlay ? 0 : 1; // don't remove the first study, which is "price"
			int j = Count;
			while ( --j >= i )
			{
				Study study = this[j];
				if ( overlay == study.IsOverlay ) RemoveAt( j );
			}
		}
	}
}
