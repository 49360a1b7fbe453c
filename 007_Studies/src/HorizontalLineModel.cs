/*
 * Holds a line's level and raises a "Value" property change only when the level actually differs.
 */
using System.Runtime.Serialization;
using SelreVel.ApplicationModel;

namespace SelreVel.Studies
{
	[DataContract]
	public class HorizontalLineModel
		: Model
	{
		private double value;

		[DataMember]
		public double Value
		{
			get
			{
				return value;
			}
			set
			{
				if (this.value != value)
				{
					this.value = value;
					RaisePropertyChanged("Value");
				}
			}
		}
	}
}
