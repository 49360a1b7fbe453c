/*
 * Delegate for the Renamed event of IAspenFileSystem.
 */
using System;

namespace SelreVel.IO
{
    public delegate void RenamedEventHandler(Object sender, RenamedEventArgs e);
}
