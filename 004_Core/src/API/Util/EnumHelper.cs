using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.Util
{
    /// <summary>The values of an enumeration, each once (aliases left out).</summary>
    public static class EnumHelper
    {
        public static IEnumerable<object> GetValues(Type enumType)
        {
            HashSet<object> seen = new HashSet<object>();
            foreach (object value in Enum.GetValues(enumType))
            {
                if (seen.Add(value))
                    yield return value;
            }
        }
    }
}
