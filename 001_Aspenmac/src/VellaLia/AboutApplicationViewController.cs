/*
 * Sets up the About window. AwakeFromNib builds a "Version short.build" string from two Info.plist
 * keys of the main bundle, colours the layer background, loads the logo image and shows the
 * version in white. ViewDidLoad turns on layer backing, and ViewDidAppear limits the window's
 * style.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace VellaLia
{
    [Register("AboutApplicationViewController")]
    public class AboutApplicationViewController : NSViewController
    {
        #region Constructors
        public AboutApplicationViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion
        public override void ViewDidAppear()
        {
            // Keeping only the titled and closable flags drops every other style flag, so the
            // window can no longer be resized or minimized.
            View.Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
        }
        public override void ViewDidLoad()
        {
            View.WantsLayer = true;
        }
        #region Outlet
        [Outlet]
        AppKit.NSImageView AppLogo { get; set; }
        [Outlet]
        AppKit.NSImageView AppLogoText { get; set; }
        [Outlet]
        AppKit.NSTextField lblAppVersion { get; set; }
        #endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            
            // Both keys are read with ToString and joined with a dot, so short version 5.2 and
            // build 310 give "Version 5.2.310".
            var strVersion = string.Format("Version {0}.{1}", NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString").ToString(), NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion").ToString());

            // The background colour and logo are set only when the view already has a layer at
            // nib-awake time; the title and version label are set either way.
            if (View.Layer != null)
            {
                View.Layer.BackgroundColor = new CGColor(0.24313726f, 0.2901961f, 0.3529412f, 1f);
                AppLogo.Image = new NSImage(NSBundle.MainBundle.PathForResource("About_VellaLia5", "png"));
            }

            this.Title = string.Format("About {0}", Configuration.AppName);
            lblAppVersion.TextColor = NSColor.FromCGColor(new CGColor(1, 1f, 1f, 1f));

            lblAppVersion.StringValue = strVersion;
        }

        /// <summary>
        /// Each outlet is disposed and then set to null, so a second call skips the ones already
        /// released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AppLogo != null)
            {
                AppLogo.Dispose();
                AppLogo = null;
            }
            if (AppLogoText != null)
            {
                AppLogoText.Dispose();
                AppLogoText = null;
            }
            if (lblAppVersion != null)
            {
                lblAppVersion.Dispose();
                lblAppVersion = null;
            }
        }
    }
}
