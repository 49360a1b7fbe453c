using SelreVel.Windows;


namespace SelreVel.Charts.Properties 
{
	/// <summary>
	/// Strongly typed access to the string resources named after this class.
	/// </summary>
	class Resources 
	{
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager 
		{
			get
			{
				// The manager is created on first use and then reused.
				if ((resourceMan == null))
				{
					resourceMan = new global::System.Resources.ResourceManager(typeof(Resources));
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		internal static global::System.Globalization.CultureInfo Culture 
		{
			get 
			{
				// While this is null, lookups use the current thread's CurrentUICulture.
				return resourceCulture;
			}
			set 
			{
				resourceCulture = value;
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Billion 
		{
			get 
			{
				// Each property below looks up the resource of its own name; GetString returns
				// null when no resource has that name.
				return ResourceManager.GetString("Billion", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Day 
		{
			get
			{
				return ResourceManager.GetString("Day", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string EquiTick
		{
			get
			{
				return ResourceManager.GetString("EquiTick", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string EquiVolume 
		{
			get
			{
				return ResourceManager.GetString("EquiVolume", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Linear 
		{
			get
			{
				return ResourceManager.GetString("Linear", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Log 
		{
			get
			{
				return ResourceManager.GetString("Log", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Million 
		{
			get
			{
				return ResourceManager.GetString("Million", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Min 
		{
			get
			{
				return ResourceManager.GetString("Min", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Month 
		{
			get
			{
				return ResourceManager.GetString("Month", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string PercentChange
		{
			get
			{
				return ResourceManager.GetString("PercentChange", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Qtr 
		{
			get
			{
				return ResourceManager.GetString("Qtr", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Week 
		{
			get
			{
				return ResourceManager.GetString("Week", resourceCulture);
			}
		}
		
		/// <summary>
		/// Looks up a localized string.
		/// </summary>
		internal static string Year 
		{
			get
			{
				return ResourceManager.GetString("Year", resourceCulture);
			}
		}
	}
}
