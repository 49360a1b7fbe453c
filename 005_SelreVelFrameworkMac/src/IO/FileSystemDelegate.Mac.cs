/*
 * Delegate for callbacks that take one IAspenFile and return nothing.
 */
namespace SelreVel.IO
{
    public delegate void FileSystemDelegate(IAspenFile file);
}
