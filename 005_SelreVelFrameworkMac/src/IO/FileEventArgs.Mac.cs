using System;

namespace SelreVel.IO
{
    /// <summary>
    /// Arguments of a <see cref="FileEventHandler"/> event.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
    }
}
