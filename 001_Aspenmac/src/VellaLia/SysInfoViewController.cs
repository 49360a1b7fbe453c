/*
 * Shows a system profile in a fixed-size borderless window and lets the user copy it. AwakeFromNib
 * hands ProcessSysetmInfo to the thread pool, which runs system_profiler at basic detail level
 * away from the main thread. It posts a loading message, and then the full output, to the text
 * view on the main thread. The copy action puts the text view's contents on the general
 * pasteboard.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace VellaLia
{
    [Register("SysInfoViewController")]
    public class SysInfoViewController : NSViewController
    {
        #region Computed Properties
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public SysInfoViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            ThreadPool.QueueUserWorkItem(ProcessSysetmInfo, null);
        }

        public override void ViewDidAppear()
        {
            // Setting equal minimum and maximum sizes keeps the window at 538 by 398 points.
            View.Window.MinSize = new CGSize(538, 398);
            View.Window.MaxSize = new CGSize(538, 398);
            View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            View.Window.StyleMask = NSWindowStyle.Borderless;
        }

        #region Customs
        void ProcessSysetmInfo(object state)
        {
            BeginInvokeOnMainThread(() =>
            {
                // Text view changes are posted to the main thread because this method runs on a
                // thread-pool thread.
                SystemInfoTextView.Editable = false;
                SystemInfoTextView.Value = "Loading System Information ...";
            });

            Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.FileName = "system_profiler";
            p.StartInfo.Arguments = "-detailLevel basic";

            p.Start();

            // Standard output is read to the end before waiting for exit, so a full output pipe
            // cannot stall the child process while this thread waits.
            string output = p.StandardOutput.ReadToEnd();

            p.WaitForExit();

            BeginInvokeOnMainThread(() =>
            {
                SystemInfoTextView.Value = output;
            });

        }
        #endregion

        #region Actions
        [Action("copySysInfo:")]
        public void CopySystemInformation(NSObject sender)
        {
            string[] arTypes = { NSPasteboard.NSStringType };
            // Declaring the type first clears the pasteboard and claims it for plain string data
            // before the text is set.
            NSPasteboard.GeneralPasteboard.DeclareTypes(arTypes, null);
            NSPasteboard.GeneralPasteboard.SetStringForType(SystemInfoTextView.Value, arTypes[0]);
        }
        #endregion

        #region Outlets
        [Outlet]
        NSButtonCell CopySysInfo { get; set; }

        [Outlet]
        NSTextView SystemInfoTextView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (CopySysInfo != null)
            {
                CopySysInfo.Dispose();
                CopySysInfo = null;
            }

            if (SystemInfoTextView != null)
            {
                SystemInfoTextView.Dispose();
                SystemInfoTextView = null;
            }
        }
        #endregion
    }
}
