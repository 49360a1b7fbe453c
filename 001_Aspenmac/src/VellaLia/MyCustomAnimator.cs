/*
 * Presentation animator that adds the presented view as a subview of the presenting view and fades
 * it in. The alpha goes from 0 to 1 through the view's animator proxy, and dismissal does nothing.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace VellaLia
{
    [Register("MyCustomAnimator")]
    public class MyCustomAnimator : NSObject, INSViewControllerPresentationAnimator
    {
        #region Constructors
        public MyCustomAnimator (IntPtr handle) : base (handle)
        {
        }
        #endregion
        public void AnimateDismissal(NSViewController viewController, NSViewController fromViewController)
        {
          
        }

        public void AnimatePresentation(NSViewController viewController, NSViewController fromViewController)
        {
            NSViewController initiatingController = fromViewController;
            NSViewController presentedController = viewController;

            // The view needs layer backing so the alpha change can be animated.
            presentedController.View.WantsLayer = true;
            presentedController.View.AlphaValue = 0.0f;
            // The view is added at its current frame, above the initiating view's existing
            // subviews.
            initiatingController.View.AddSubview(presentedController.View);
            ((NSView)presentedController.View.Animator).AlphaValue = 1.0f;
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
