using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace SelreVel.Charts.Models {
	/// <summary>
	/// DataContractSerializer skips field initializers, so a member missing from saved data comes
	/// back as its default, e.g. BarIndex 0 rather than -1, BarPitch 0 and RefTime
	/// DateTime.MinValue.
	/// </summary>
	[DataContract]
	public class TimeAxisDataModel {
		// axis alignment towards the ref bar if there is enough space
		AlignmentX alignment = AlignmentX.Right;
		// true if axis span is a full trading day
		bool autoScale = true;
		// take over the moveable span from this bar index
		int barIndex = -1;
		// width in pixels of a bar
		double barPitch = 10.0;
		// time at the reference bar
		DateTime refTime = DateTime.MaxValue;
		
		[DataMember]
		public AlignmentX Alignment { get { return alignment; } set { alignment = value; } }

		[DataMember]
		public bool AutoScale { get { return autoScale; } set { autoScale = value; } }
		
		[DataMember]
		public int BarIndex { get { return barIndex; } set { barIndex = value; } }
		
		[DataMember]
		public double BarPitch { get { return barPitch; } set { barPitch = value; } }

		[DataMember]
		public DateTime RefTime { get { return refTime; } set { refTime = value; } }
	}
}
