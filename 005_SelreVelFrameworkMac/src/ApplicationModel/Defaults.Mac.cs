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
        /// <summary>
        /// The one shared instance; the file system is static and is set apart from it.
        /// </summary>
        public static readonly Defaults Instance = new Defaults();

        public static IAspenFileSystem FileSystem { get; set; }

        private readonly Dictionary<Type, object> defaults = new Dictionary<Type, object>();

        /// <summary>The default object of the type; when none was set, a new object of the type as it makes itself (null when it can't).</summary>
        public object GetDefault(Type type)
        {
            if (type == null)
                return null;
            // The lock covers only the lookup. A type with no stored default gets a new object on
            // every call, built outside the lock.
            lock (defaults)
            {
                object value;
                if (defaults.TryGetValue(type, out value))
                    return value;
            }
            // Only a type with a public parameterless constructor is built; any other type gives
            // null.
            return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        }

        public void SetDefault(Type type, object value)
        {
            lock (defaults)
            {
                // Setting a type again replaces its earlier default. A null type throws here,
                // while GetDefault returns null for it.
                defaults[type] = value;
            }
        }
    }
}
