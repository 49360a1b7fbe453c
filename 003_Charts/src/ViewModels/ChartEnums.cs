/*
 * Lists chart editing modes: none, zoom, pan and design.
 */
namespace SelreVel.Charts.ViewModels
{
    public enum EditMode
    {
        None,
        Zoom,
        Pan,
        Design
    }
}
