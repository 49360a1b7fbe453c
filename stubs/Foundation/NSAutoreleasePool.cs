// Stand-in for Xamarin.Mac's Foundation.NSAutoreleasePool, which no package serves on .NET 10.
// On the Mac the pool released the Objective-C objects made inside its using block; without the
// Objective-C runtime there are none, so disposing the pool has nothing to release.
using System;

namespace Foundation
{
    public class NSAutoreleasePool : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
