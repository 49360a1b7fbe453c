using System;

namespace SelreVel
{
	/// <summary>
	/// The application's single instance: its Context is the type the resource managers are made for.
	/// </summary>
	public sealed class Master
	{
		/// <summary>
		/// Created once by the static initializer. Context stays typeof(Master) until set.
		/// </summary>
		private static readonly Master instance = new Master();

		private Type context = typeof(Master);

		public static Master Instance
		{
			get { return instance; }
		}

		public Type Context
		{
			get { return context; }
			set { context = value; }
		}
	}
}
