using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SelreVel.Resource
{
	/// <summary>
	/// Looks up the strings of a part (Properties.Resources) in resource files: XML files of
	/// &lt;data name="..."&gt;&lt;value&gt;...&lt;/value&gt;&lt;/data&gt; entries shipped beside the program.
	/// </summary>
	public class ResourceManager
	{
		private readonly Type context;
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public ResourceManager(Type context)
		{
			this.context = context;
		}

		/// <summary>
		/// Reads a resource file; a relative path is looked for in the current folder, then in the program's folder.
		/// </summary>
		public void LoadResourceFiles(string path)
		{
			// Falls back to the program folder only for a missing relative path: "res.xml" becomes
			// BaseDirectory\res.xml. A missing rooted path reaches Load and throws.
			if (!File.Exists(path) && !Path.IsPathRooted(path))
			{
				path = Path.Combine(AppContext.BaseDirectory, path);
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlElement data in doc.DocumentElement.SelectNodes("data"))
			{
				XmlNode value = data.SelectSingleNode("value");
				// A repeated name, in this file or a later one, overwrites the earlier entry. An
				// entry without a value element maps to an empty string.
				strings[data.GetAttribute("name")] = value != null ? value.InnerText : string.Empty;
			}
		}

		public string GetString(string name)
		{
			return GetString(name, null);
		}

		/// <summary>
		/// The culture is ignored. A null or unknown name returns null.
		/// </summary>
		public string GetString(string name, CultureInfo culture)
		{
			string value;
			return name != null && strings.TryGetValue(name, out value) ? value : null;
		}
	}
}
