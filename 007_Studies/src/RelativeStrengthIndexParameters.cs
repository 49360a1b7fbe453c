using System.Runtime.Serialization;

namespace SelreVel.Studies
{
	/// <summary>
	/// Relative Strength Index parameters.
	/// </summary>
	[DataContract]
	public class RelativeStrengthIndexParameters : StudyParameters
	{
		private int period = 14;

		/// <summary>
		/// Relative Strength Index Period.
		/// </summary>
		[DataMember]
		public virtual int Period
		{
			get { return period; }
			set
			{
				// Zero or negative values are ignored and the previous period is kept, which keeps
				// 1.0 / period finite.
				if (value > 0)
				{
					period = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the price series.
		/// </summary>
		[DataMember]
		public DataSeries Price { get; set; } = DataSeries.FirstStudy;


		/// <summary>
		/// Calaculation delay
		/// </summary>
		public override int Delay
		{
			// A fixed warm-up of 50 plus five periods. Period 14 gives 120.
			get { return 50 + period * 5; }
		}

		/// <summary>
		/// Returns a string representing the object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Only the period is shown, not the price series.
			return period.ToString();
		}

		/// <summary>
		/// Gets the parameter value label.
		/// </summary>
		/// <returns></returns>
		public override string GetParamValueLabel()
		{
			return $"{Period}";
		}
	}
}
