namespace SelreVel.IO
{
    /// <summary>
    /// Information about a path on an <see cref="IAspenFileSystem"/>.
    /// </summary>
    public class AspenFileInfo
    {
    }
}
