/*
 * Runs the server-list settings window. ServerSettingDataSource holds the ServerSetting entries
 * that the table shows. ServerSettingTableDelegate builds a cell for each column from those
 * entries and raises OnSelectedURL when a row is about to be selected. ServerSettingViewController
 * loads the list from stored preferences or from an embedded XML resource, tracks the selected
 * row, and opens AddServerSettingViewController to add or edit entries. On save it writes the URL,
 * WSA, JACC and the XML-serialized list back to AppDelegate.Preferences and offers a restart when
 * the URL changed. The controller, data source and delegate share one Servers list, so row indexes
 * refer to its current order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using Foundation;
using System.IO;
using System.Xml.Serialization;
using CoreGraphics;

namespace VellaLia
{
    public class ServerSettingTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// Cells are both created and reused under this identifier, so MakeView can return a cell
        /// that this method made earlier.
        /// </summary>
        private const string CellIdentifier = "ProdCell";
        private ServerSettingDataSource DataSource;

        public ServerSettingTableDelegate(ServerSettingDataSource datasource)
        {
            this.DataSource = datasource;
        }
        /// <summary>
        /// Carries the URL of the row being selected and that row's index.
        /// </summary>
        public delegate void SelectedURL(string strURL, nint nSelectIndex);
        public event SelectedURL OnSelectedURL;

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // This pattern allows you to reuse existing views when they are no-longer in use.
            // If the returned view is null, you instance up a new view
            // If a non-null view is returned, you modify it enough to reflect the new data

            // See if there is an view we can reuse
            var cell = (NSTextField)tableView.MakeView(CellIdentifier, this);
            // When no reusable cell exists yet, a borderless, transparent, selectable but
            // read-only text field is created.
            if (cell == null)
            {
                cell = new NSTextField();
                cell.Identifier = CellIdentifier;
                cell.BackgroundColor = NSColor.Clear;
                cell.Bordered = false;
                cell.Selectable = true;
                cell.Editable = false;
            }

            // The column is chosen by its header title. A column with any other title gets no new
            // text, so a reused cell keeps its earlier value.
            switch (tableColumn.Title)
            {
                case "Server name":
                    cell.StringValue = DataSource.Servers[(int)row].ServerName;
                    break;
                case "URL":
                    cell.StringValue = DataSource.Servers[(int)row].URL;
                    break;
                case "Description":
                    cell.StringValue = DataSource.Servers[(int)row].Description;
                    break;
            }
            return cell;
        }

        /// <summary>
        /// The event fires before the row becomes selected, and every row is allowed.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            if (OnSelectedURL != null)
                OnSelectedURL(DataSource.Servers[(int)row].URL, row);
            return true;
        }
    }

    public class ServerSettingDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// The controller adds to, replaces in and removes from this same list, and the table reads
        /// its row count from it.
        /// </summary>
        public List<ServerSettings.ServerSetting> Servers = new List<ServerSettings.ServerSetting>();
        public ServerSettingDataSource() : base()
        {
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return Servers.Count;
        }
    }

    [Register("ServerSettingViewController")]
    public class ServerSettingViewController : NSViewController
    {
        ServerSettingDataSource TableDataSource;
        ServerSettingTableDelegate TableDelegate = null;

        /// <summary>
        /// nint.MaxValue means "no row selected"; update and delete check for it before indexing
        /// Servers.
        /// </summary>
        nint _nSelectRowIndex = nint.MaxValue;

        public ServerSettingViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidAppear()
        {
            View.Window.StyleMask = NSWindowStyle.Titled;
        }

        public override void AwakeFromNib()
        {
           

            base.AwakeFromNib();

            // The data source is created and filled before the table gets it and the delegate, so
            // the table's first load already sees the loaded list.
            TableDataSource = new ServerSettingDataSource();
            
                LoadServerSettings();
                ServerSettingTable.DataSource = TableDataSource;


                TableDelegate = new ServerSettingTableDelegate(TableDataSource);
                TableDelegate.OnSelectedURL += TableDelegate_OnSelectedURL;
                ServerSettingTable.Delegate = TableDelegate;

                // When no URL is stored, this falls back to
                // iqinvest.VellaLia_ViewController._DefaultURL; WSA and JACC fall back to empty
                // strings.
                if (!String.IsNullOrEmpty(AppDelegate.Preferences.URL))
                    SelectedServerTextField.StringValue = AppDelegate.Preferences.URL;
                else
                    SelectedServerTextField.StringValue = iqinvest.VellaLia_ViewController._DefaultURL;


                if (!String.IsNullOrEmpty(AppDelegate.Preferences.WSA))
                    WSAServerTextField.StringValue = AppDelegate.Preferences.WSA;
                else
                    WSAServerTextField.StringValue = "";


                if (!String.IsNullOrEmpty(AppDelegate.Preferences.JACC))
                    JACCServerTextField.StringValue = AppDelegate.Preferences.JACC;
                else
                    JACCServerTextField.StringValue = "";
        }

        /// <summary>
        /// Shows the chosen URL as the pending selection and remembers its index for update and
        /// delete.
        /// </summary>
        void TableDelegate_OnSelectedURL(string strURL, nint nSelectIndex)
        {
            SelectedServerTextField.StringValue = strURL;
            _nSelectRowIndex = nSelectIndex;
        }

        /// <summary>
        /// Starts a new instance of this bundle through open -n -b. It then picks the running
        /// instance with the latest launch date, brings it to the front and terminates the current
        /// one.
        /// </summary>
        void RestartApplication()
        {
            var task = new NSTask();
            task.LaunchPath = "/usr/bin/open";
            task.Arguments = new string[] { "-n", "-b", NSBundle.MainBundle.BundleIdentifier };
            task.Launch();
            task.WaitUntilExit();

            NSRunningApplication newAppInstance = null;
            NSRunningApplication[] runningAppInstances = NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier);
            foreach (NSRunningApplication tempInstance in runningAppInstances)
            {
                if (newAppInstance == null)
                    newAppInstance = tempInstance;
                else
                {
                    // Ascending means the kept instance launched earlier than tempInstance, so the
                    // loop ends holding the newest launch.
                    if (newAppInstance.LaunchDate.Compare(tempInstance.LaunchDate) == NSComparisonResult.Ascending)
                        newAppInstance = tempInstance;
                }
            }

            // Bring to front the new instance -- i.e. bring back to front our newly loaded instance.
            if (newAppInstance != null)
                newAppInstance.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);

            NSApplication.SharedApplication.Terminate(this);
        }

        /// <summary>
        /// The new entry is added at the end without sorting; the list is sorted by name again only
        /// when LoadServerSettings runs.
        /// </summary>
        public void AddNewServer(ServerSettings.ServerSetting server)
        {
            TableDataSource.Servers.Add(server);
            ServerSettingTable.ReloadData();
        }

        /// <summary>
        /// Replaces the entry at the remembered row; when no row is selected it does nothing.
        /// </summary>
        public void UpdateServer(ServerSettings.ServerSetting server)
        {
            if (_nSelectRowIndex != nint.MaxValue)
            {
                TableDataSource.Servers[(int)_nSelectRowIndex] = server;
                ServerSettingTable.ReloadData();
            }
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
        }

        public override void PerformSegue(string identifier, NSObject sender)
        {

        }

        [Action("addServerSetting:")]
        public void AddServerSetting(Foundation.NSObject sender)
        {
            // A new form is made from the Main storyboard each time, and it reports back to this
            // controller through its Delegate field.
            AddServerSettingViewController addServerSettingView = (AddServerSettingViewController)AppKit.NSStoryboard.FromName("Main", null).InstantiateControllerWithIdentifier("AddServerSettingViewController");
            addServerSettingView.Title = "Add server setting";
            addServerSettingView.Delegate = this;
            addServerSettingView.IsUpdateMode = false;
            PresentViewControllerAsModalWindow(addServerSettingView);
        }

        [Action("updateServerSetting:")]
        public void UpdateServerSetting(Foundation.NSObject sender)
        {
            // If no row is selected, an informational alert is shown and no form opens.
            if (_nSelectRowIndex == nint.MaxValue)
            {
                AppKit.NSAlert alert = new AppKit.NSAlert()
                {
                    AlertStyle = AppKit.NSAlertStyle.Informational,
                    MessageText = "Info",
                    InformativeText = "Please select server."
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            AddServerSettingViewController addServerSettingView = (AddServerSettingViewController)AppKit.NSStoryboard.FromName("Main", null).InstantiateControllerWithIdentifier("AddServerSettingViewController");
            // The entry is passed before the form is presented so the form can prefill its fields;
            // IsUpdateMode makes its button call UpdateServer instead of AddNewServer.
            addServerSettingView.InitialValue(TableDataSource.Servers[(int)_nSelectRowIndex]);
            addServerSettingView.Title = "Update server setting";
            addServerSettingView.IsUpdateMode = true;
            addServerSettingView.Delegate = this;
            PresentViewControllerAsModalWindow(addServerSettingView);
        }

        [Action("deleteServerSetting:")]
        public void DeleteServerSetting(Foundation.NSObject sender)
        {
            if (_nSelectRowIndex == nint.MaxValue)
            {
                AppKit.NSAlert alert = new AppKit.NSAlert()
                {
                    AlertStyle = AppKit.NSAlertStyle.Informational,
                    MessageText = "Info",
                    InformativeText = "Please select server."
                };
                alert.AddButton("OK");
                alert.RunModal();
                return;
            }

            // The selection is cleared afterwards because the old index may now point at a
            // different entry or past the end of the list.
            TableDataSource.Servers.RemoveAt((int)_nSelectRowIndex);
            ServerSettingTable.ReloadData();
            _nSelectRowIndex = nint.MaxValue;
        }

        [Action("saveServerSetting:")]
        public void SaveServerSetting(Foundation.NSObject sender)
        {
            // Holds the URL stored before this save, captured only when the field has text. It is
            // compared with the new value below to decide whether to offer a restart. Example:
            // stored "A" and field "B" give strDefaultURL "A" and a new URL "B", so the prompt
            // appears.
            string strDefaultURL = "";

            if (!String.IsNullOrEmpty(SelectedServerTextField.StringValue))
            {
                strDefaultURL = AppDelegate.Preferences.URL;
                AppDelegate.Preferences.URL = SelectedServerTextField.StringValue.Trim();
            }
            
            // An empty field clears the stored WSA or JACC value instead of keeping the old one.
            if (!String.IsNullOrEmpty(WSAServerTextField.StringValue))
                AppDelegate.Preferences.WSA = WSAServerTextField.StringValue.Trim();
            else
                AppDelegate.Preferences.WSA = "";

            if (!String.IsNullOrEmpty(JACCServerTextField.StringValue))
                AppDelegate.Preferences.JACC = JACCServerTextField.StringValue.Trim();
            else
                AppDelegate.Preferences.JACC = "";

            try
            {
                // The whole list is written in its current order as one XML document into
                // SERVERLIST; if serialization fails, the earlier SERVERLIST stays in place.
                XmlSerializer ser = new XmlSerializer(Type.GetType("ServerSettings.ServerSettings"));
                StringBuilder stringBuilder = new StringBuilder();
                using (TextWriter writer = new StringWriter(stringBuilder))
                {
                    ServerSettings.ServerSettings serverSettings = new ServerSettings.ServerSettings();
                    serverSettings.ServerSetting = TableDataSource.Servers.ToArray();
                    ser.Serialize(writer, serverSettings);
                }

                AppDelegate.Preferences.SERVERLIST = stringBuilder.ToString();
            }
            catch (Exception exx)
            {
                ;
            }

            if (strDefaultURL != AppDelegate.Preferences.URL)
            {
                AppKit.NSAlert alert = new AppKit.NSAlert()
                {
                    AlertStyle = AppKit.NSAlertStyle.Informational,
                    MessageText = "Confirmation",
                    InformativeText = "Setting will take affect after restart application.\r\n Do you want to restart application?\r\n(Yes = Restart, No = Later)"
                };
                alert.AddButton("Yes");
                alert.AddButton("No");

                // 1000 is the AppKit return code for the first button added, here "Yes". "No" only
                // closes the window, and the preferences are already saved.
                if (alert.RunModal() == 1000)
                {
                    RestartApplication();
                }
                else
                    DismissController(this);
            }
            else
                DismissController(this);
        }

        [Action("cancelServerSetting:")]
        public void CancelServerSetting(Foundation.NSObject sender)
        {
        }

        #region Helper methods
        /// <summary>
        /// Fills TableDataSource.Servers and returns true, or returns false if reading or
        /// deserializing throws. When SERVERLIST is empty, the embedded ServerSettings.xml resource
        /// is deserialized, then read again as raw text so SERVERLIST holds the XML for later runs.
        /// </summary>
        bool LoadServerSettings()
        {
            XmlSerializer ser = new XmlSerializer(Type.GetType("ServerSettings.ServerSettings"));
            Stream reader = null;
            try
            {
                if (String.IsNullOrEmpty(AppDelegate.Preferences.SERVERLIST))
                {
                    //Add from XML
                    reader = Assembly.GetExecutingAssembly().GetManifestResourceStream("VellaLia.Settings.ServerSettings.xml");
                    TableDataSource.Servers.AddRange(((ServerSettings.ServerSettings)ser.Deserialize(reader)).ServerSetting);
                    StreamReader str = new StreamReader(reader);
                    // The deserializer has moved the stream forward, so it is rewound before the
                    // raw text is read.
                    reader.Position = 0;
                    AppDelegate.Preferences.SERVERLIST = str.ReadToEnd();
                    str.Close();
                }
                else
                    TableDataSource.Servers.AddRange(((ServerSettings.ServerSettings)ser.Deserialize(new StringReader(AppDelegate.Preferences.SERVERLIST))).ServerSetting);
                // Entries are sorted by ServerName with ordinal comparison, so uppercase names
                // come before lowercase ones: "Zeta" sorts ahead of "alpha".
                TableDataSource.Servers.Sort((ServerSettings.ServerSetting c1, ServerSettings.ServerSetting c2) => String.Compare(c1.ServerName, c2.ServerName, StringComparison.Ordinal));
                return true;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return false;
        }
        #endregion

        #region Outlets
        [Outlet]
        NSTextField JACCServerTextField { get; set; }

        [Outlet]
        NSTextField SelectedServerTextField { get; set; }

        [Outlet]
        NSTableView ServerSettingTable { get; set; }

        [Outlet]
        NSTextField WSAServerTextField { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (SelectedServerTextField != null)
            {
                SelectedServerTextField.Dispose();
                SelectedServerTextField = null;
            }

            if (ServerSettingTable != null)
            {
                ServerSettingTable.Dispose();
                ServerSettingTable = null;
            }

            if (WSAServerTextField != null)
            {
                WSAServerTextField.Dispose();
                WSAServerTextField = null;
            }

            if (JACCServerTextField != null)
            {
                JACCServerTextField.Dispose();
                JACCServerTextField = null;
            }
        }
        #endregion
    }
}
