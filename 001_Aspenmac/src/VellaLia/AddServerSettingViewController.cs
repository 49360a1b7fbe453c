/*
 * A modal form for entering or editing one server entry: its name, URL and description. Before
 * presenting it, ServerSettingViewController sets Delegate and IsUpdateMode, and for edits it also
 * calls InitialValue. The add action builds a new ServerSetting from the three text fields and
 * hands it back through Delegate.AddNewServer or Delegate.UpdateServer, then closes the form.
 */
using System;
using AppKit;
using Foundation;

namespace VellaLia
{
    [Register("AddServerSettingViewController")]
    public class AddServerSettingViewController : NSViewController
    {
        #region Computed Properties
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public AddServerSettingViewController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Variable
        /// <summary>
        /// Must be set before the add action runs, because it is used there without a null check.
        /// </summary>
        public ServerSettingViewController Delegate;
        public bool IsUpdateMode = false;
        public ServerSettings.ServerSetting updateServer = null;
        #endregion

        public override void ViewDidAppear()
        {
            // A style mask of Titled alone gives the window a title bar but no close, minimize or
            // resize buttons, so the window is closed by DismissController in the add action.
            View.Window.StyleMask = NSWindowStyle.Titled;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The fields are prefilled only when InitialValue has set updateServer by the time
            // this runs; otherwise they keep their storyboard contents.
            if (updateServer != null)
            {
                ServerNameTextField.StringValue = updateServer.ServerName;
                URLTextField.StringValue = updateServer.URL;
                DescriptionTextField.StringValue = updateServer.Description;
            }
        }

        #region Properties
        public void InitialValue(ServerSettings.ServerSetting server)
        {
            updateServer = server;
        }
        #endregion

        #region Actions

        [Action("addServerSetting:")]
        public void AddServerSetting(Foundation.NSObject sender)
        {
            Console.WriteLine(ServerNameTextField.StringValue);
            Console.WriteLine(URLTextField.StringValue);
            Console.WriteLine(DescriptionTextField.StringValue);

            // In update mode the parent replaces the row at its own selected index, because the
            // form does not carry which row was edited.
            if (IsUpdateMode)
            {
                Delegate.UpdateServer(new ServerSettings.ServerSetting(ServerNameTextField.StringValue, URLTextField.StringValue, DescriptionTextField.StringValue));
            }
            else
            {
                Delegate.AddNewServer(new ServerSettings.ServerSetting(ServerNameTextField.StringValue, URLTextField.StringValue, DescriptionTextField.StringValue));

            }
            DismissController(this);
        }
        #endregion

        #region Outlets
        [Outlet]
        NSButton AddServerSettingButton { get; set; }

        [Outlet]
        NSTextField DescriptionTextField { get; set; }

        [Outlet]
        NSTextField ServerNameTextField { get; set; }

        [Outlet]
        NSTextField URLTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AddServerSettingButton != null)
            {
                AddServerSettingButton.Dispose();
                AddServerSettingButton = null;
            }

            if (ServerNameTextField != null)
            {
                ServerNameTextField.Dispose();
                ServerNameTextField = null;
            }

            if (URLTextField != null)
            {
                URLTextField.Dispose();
                URLTextField = null;
            }

            if (DescriptionTextField != null)
            {
                DescriptionTextField.Dispose();
                DescriptionTextField = null;
            }
        }
        #endregion
    }
}
