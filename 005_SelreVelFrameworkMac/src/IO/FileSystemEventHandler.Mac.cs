/*
 * Delegate for IAspenFileSystem's Created, Changed and Deleted events.
 */
using System;

namespace SelreVel.IO
{
    public delegate void FileSystemEventHandler(Object sender, FileSystemEventArgs e);
}
