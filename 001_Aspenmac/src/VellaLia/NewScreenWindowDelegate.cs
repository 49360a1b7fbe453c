/*
 * Passes window closing on to form-level callbacks, using the form ID from _nwc's WindowState.
 * WindowShouldClose lets the window close when no handler is attached, or when the handler sets
 * the flag to true. WillClose reports the closed form. _nwc must be set before either runs.
 */
using AppKit;
using Foundation;
using iqinvest;
using Messaging;
using WebKit;
using static Messaging.NotificationMessageObj;

namespace VellaLia
{
    public class NewScreenWindowDelegate : NSWindowDelegate
    {
        #region NewScreenWindowDelegateDelegate
        public delegate void OnClosingForm(string strFormID, ref bool isShouldCloseForm);
        public OnClosingForm OnClosingFormEvent;
        public delegate void OnClosedForm(string strFormID);
        public OnClosedForm OnClosedFormEvent;
        #endregion

        #region Computed Properties
        public NewScreenViewController _nwc;
        #endregion
        #region Override Methods
        public override void WillClose(NSNotification notification)
        {
            if (OnClosedFormEvent != null)
            {
                OnClosedFormEvent(_nwc.WindowState.FormID);
            }
        }
        public override bool WindowShouldClose(NSObject sender)
        {
            // The flag starts as false, so a handler that never sets it stops the window from
            // closing.
            bool isShouldCloseForm = false;
            if (OnClosingFormEvent != null)
            {
                OnClosingFormEvent(_nwc.WindowState.FormID, ref isShouldCloseForm);
                if (!isShouldCloseForm)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
