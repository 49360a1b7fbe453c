using System;
using System.Collections.Generic;
using SelreVel.IO;

namespace SelreVel.ApplicationModel
{
    /// <summary>
    /// The defaults of the application that its parts share: the file system the user's files are in, and the
    /// default object of a type (the settings a new study of that type starts from).
    /// </summary>
    public class Defaults
    {
        public static readonly Defaults Instance = new Defaults();

        public static IAspenFileSystem FileSystem { get; set; }

        private readonly Dictionary<Type, object> defaults = new Dictionary<Type, object>();

        /// <summary>The default object of the type, or null when none was set.</summary>
        public object GetDefault(Type type)
        {
            lock (defaults)
            {
                object value;
                return type != null && defaults.TryGetValue(type, out value) ? value : null;
            }
        }

        public void SetDefault(Type type, object value)
        {
            lock (defaults)
            {
                defaults[type] = value;
            }
        }
    }
}
