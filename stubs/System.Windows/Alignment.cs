// Stand-in for WPF's alignment enums (System.Windows), which no package serves on .NET 10.
// Only what the studies and the chart adapter name: where a study's text label sits against its bar.
namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
}
