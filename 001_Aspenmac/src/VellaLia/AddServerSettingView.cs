/*
 * An AppKit view registered under its class name for storyboard use; the constructor only passes
 * the native handle to the base class, and SetData and ReleaseDesignerOutlets do nothing.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace VellaLia
{
    [Register("AddServerSettingView")]
    public class AddServerSettingView : NSView
    {
        #region Constructors
        // Called when created from unmanaged code
        public AddServerSettingView(IntPtr handle) : base(handle)
        {
          
        }
        #endregion

        #region Custom Actions
        public void SetData(string strURL)
        {
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
