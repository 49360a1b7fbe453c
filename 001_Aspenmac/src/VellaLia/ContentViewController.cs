/*
 * A view controller registered for storyboard use; its constructor only passes the native handle
 * to the base class, and it adds no behavior of its own.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using JSBridge;

namespace VellaLia
{
    [Register("ContentViewController")]
    public class ContentViewController : NSViewController
    {
        #region Computed Properties
        #endregion

        #region Constructors
        
        public ContentViewController(IntPtr handle) : base(handle)
        {

        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
