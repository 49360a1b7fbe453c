/*
 * Abstract serializable base whose Clone gives subclasses a shallow memberwise copy.
 */
using System.Runtime.Serialization;

namespace SelreVel.TrendLines.Models
{
	[DataContract]
	public abstract class TrendModel
	{
		public virtual TrendModel Clone()
		{
			return (TrendModel)base.MemberwiseClone();
		}
	}
}
