/*
 * A moving-average study preset to the simple type with a starting period of 5. Its average type
 * property is hidden from the property grid and excluded from serialization, while reads and
 * writes still reach the base.
 */
using System.ComponentModel;
using System.Windows;
using System.ServiceModel;
using SelreVel.Windows.Media;
using System.Runtime.Serialization;
using SelreVel.Utilities;

namespace SelreVel.Studies
{
	/// <summary>
	/// Summary description for SimpleMovingAverage.
	/// </summary>
	[DataContract]
	public class SimpleMovingAverage : MovingAverage
	{
		public SimpleMovingAverage()
		{
			Parameters = new SimpleMovingAverageParameters();
		}

	}


	public class SimpleMovingAverageParameters : MovingAverageParameters
	{

		public SimpleMovingAverageParameters()
			: base(MovingAverageType.Simple, 5)
		{
		}

		[Browsable(false),IgnoreDataMember]
        public override MovingAverageType AverageType
        {
			get { return base.AverageType; }
            set {base.AverageType = value; }
		}

	}
}
