using System;

namespace SelreVel.ApplicationModel
{
	/// <summary>
	/// Makes the objects the application's commands create (a study for a study command) with their default settings.
	/// </summary>
	public sealed class Defaults
	{
		private static readonly Defaults instance = new Defaults();

		public static Defaults Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// A new object of the type, as its parameterless constructor sets it up; null for a type without one.
		/// </summary>
		public object GetDefault(Type type)
		{
			if (type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
			{
				return null;
			}
			return Activator.CreateInstance(type);
		}
	}
}
