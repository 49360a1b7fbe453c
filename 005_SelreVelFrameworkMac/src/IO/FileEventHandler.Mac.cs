/*
 * Delegate for handlers taking a sender and FileEventArgs.
 */
using System;

namespace SelreVel.IO
{
    public delegate void FileEventHandler(Object sender, FileEventArgs e);
}
