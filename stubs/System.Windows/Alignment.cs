// Stand-in for WPF's alignment enums (System.Windows, System.Windows.Media), which no package serves on .NET 10.
// Only what the studies and charts name: where a study's text label sits against its bar, and which way a
// time axis lines up (Near: from the reference bar on).
namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
}

namespace System.Windows.Media
{
    public enum AlignmentX { Left, Center, Right, Near }
}
