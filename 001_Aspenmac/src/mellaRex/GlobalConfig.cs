/*
 * One shared en-US culture, fixed whatever the machine's locale.
 */
using System.Globalization;

namespace mellaRex
{
    public class GlobalConfig
    {
        public static CultureInfo UICultureInfo = new CultureInfo("en-US");
    }
}
