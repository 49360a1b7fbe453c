using System.Runtime.Serialization;

namespace SelreVel.Windows.Data
{
	/// <summary>
	/// Base of the items a chart binds to (studies, study lines).
	/// </summary>
	[DataContract]
	public class BindableObject
	{
	}
}
