/*
 * Connects Outlook ribbon, tray-icon and explorer events to a DVBLink EPG provider and a watch
 * provider. The ribbon callbacks translate each control's ID through CMD and build EpgListingKeys
 * from the inspector item or the explorer folder and selection. They then ask the EPG provider
 * whether the request can be processed before they record, cancel, delete or resync. StartProvider
 * creates the EPG provider, loads channels into the configured root folder and starts a one-minute
 * timer that triggers periodic resyncs. Series options chosen in combo boxes live in a static
 * ScheduleSettingMap, which every instance shares and which each provider start clears. After most
 * actions every ribbon control is invalidated so Outlook queries labels and enabled states again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using DVBLink.Mobile;
using AddinImpl.MAPI;
using AddinImpl.Listing;
using AddinImpl.UI;
using AddinImpl.Utils;
using AddinImpl.Provider;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl
{
    public class DynamicHandler : IDisposable
    {
        private Outlook.Application myApplication;
        private DVBLinkEpgProvider myDVBProvider;
        private DVBLinkWatchProvider myPlayProvider;
        /// <summary>
        /// Kept so the tray menu's Popup handler can refresh its check mark from the ShowBalloon
        /// setting before the menu is shown.
        /// </summary>
        private MenuItem myMenuShowBalloons;
        /// <summary>
        /// Null while no sync is scheduled; StartStopSyncTimer is the only code that creates or
        /// clears it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mySyncTimer;
        /// <summary>
        /// True until StartProvider first reaches a valid root folder; that first run may load only
        /// the channels instead of the full EPG.
        /// </summary>
        private bool FirstStart;

        /// <summary>
        /// Static, so all instances share it; entries are looked up per ribbon control and removed
        /// by entry ID, and StartProvider clears the whole map.
        /// </summary>
        private static ScheduleSettingMap ourSeriesSettings = new ScheduleSettingMap();

        /// <summary>
        /// Called with a ribbon control ID to make Outlook query that control again; while it is
        /// unset, invalidation does nothing.
        /// </summary>
        public InvalidateControl InvalidateDelegate { get; set; }

        public DynamicHandler(Outlook.Application app)
        {
            Init(app);
        }

        /// <summary>
        /// Prepares only the tray icon and its menu; the EPG provider is started later by a folder
        /// switch, a ribbon button or the sync timer.
        /// </summary>
        private void Init(Outlook.Application app)
        {
            try
            {
                FirstStart = true;
                myApplication = app;

                // Builds the tray animation frames from the sync and calendar icons and stores
                // them in a static list used by TrayIconAnimate.
                TrayIconAnimate.ourIconsList = ImageAnimate.CreateIcons(FileTools.GetIcon("EpgSync.ico"), FileTools.GetIcon("Calendar.ico"), 15);

                // Create a tray icon.
                System.Windows.Forms.ContextMenu trayMenu = new System.Windows.Forms.ContextMenu();
                MenuItem menuCancel = new MenuItem("Cancel Processing");
                menuCancel.Click += new EventHandler(DynamicHandler_CancelProcessing);
                trayMenu.MenuItems.Add(menuCancel);
                myMenuShowBalloons = new MenuItem("Display balloon text");
                myMenuShowBalloons.Click += DynamicHandler_DisplayBalloon;
                // The check mark is refreshed on each popup, so changes to ShowBalloon made
                // elsewhere are shown the next time the menu opens.
                trayMenu.Popup += DynamicHandler_UpdateTrayIconMenuItems;
                trayMenu.MenuItems.Add(myMenuShowBalloons);

                // Logger owns the tray icon, and only its first allocation keeps this menu.
                Logger.AllocTrayIcon(trayMenu);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so constructing the handler never throws.
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Cleans up through Dispose when the handler is collected without OnClose having run.
        /// </summary>
        ~DynamicHandler()
        {
            Dispose();
        }

        /// <summary>
        /// Drops the cached series setting for this entry ID from the shared map.
        /// </summary>
        public static void ResetDataFor(string entryId)
        {
            ourSeriesSettings.Remove(entryId);
        }

        /// <summary>
        /// Does nothing while no EPG provider has been started.
        /// </summary>
        private void DynamicHandler_CancelProcessing(object sender, EventArgs e)
        {
            Logger.LogInfo("Processing Cancel");
            if (myDVBProvider != null)
            {
                myDVBProvider.Cancel();
            }
        }

        private void DynamicHandler_DisplayBalloon(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Stores the inverse of the current check state; the check mark itself is updated
                // by the next Popup.
                Properties.Settings.Default.ShowBalloon = !menuItem.Checked;
                Properties.Settings.Default.Save();
            }
        }

        private void DynamicHandler_UpdateTrayIconMenuItems(object sender, EventArgs e)
        {
            if (myMenuShowBalloons != null)
            {
                myMenuShowBalloons.Checked = Properties.Settings.Default.ShowBalloon;
            }
        }

        protected virtual void Close()
        {
        }

        /// <summary>
        /// Gives the settings, manual-recording and transcoding dialogs an owner window.
        /// </summary>
        private IWin32Window GetParentWindow()
        {
            return new OfficeWin32Window(null);
        }

        private void InvalidateControl(string id)
        {
            if (InvalidateDelegate != null)
            {
                InvalidateDelegate(id);
            }
        }

        string ModuleFolder
        {
            get
            {
                string applicationPath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a URI, so it is turned into a local path before the directory name
                // is taken.
                return System.IO.Path.GetDirectoryName(new Uri(applicationPath).LocalPath);
            }
        }

        /// <summary>
        /// Reads the embedded resource named after the ribbon ID plus ".xml".
        /// </summary>
        public virtual string GetRibbonXML(string ribbonID)
        {
            try
            {
                Stream ribbonStream;
                using (ribbonStream = GetRibbonStreamFromFile(ribbonID))
                {
                    return new StreamReader(ribbonStream).ReadToEnd();
                }
            }
            catch
            {
                // Any failure, such as an unknown ribbon ID, yields an empty string.
                return "";
            }
        }

        private Stream GetRibbonStreamFromFile(string ribbonID)
        {
            return FileTools.GetResourceStream(ribbonID + ".xml");
        }

        public stdole.IPictureDisp GetImage(string imageName)
        {
            return FileTools.GetImage(imageName);
        }

        public string GetImageFileName(string imageName)
        {
            return FileTools.GetImageFileName(imageName);
        }

        #region Overrides
        public virtual void OnRibbonLoad(Office.IRibbonUI ribbonUI)
        {
        }

        public virtual void OnBeforeItemPaste(ref object clipboardContent, Outlook.MAPIFolder target, ref bool cancel)
        {

        }

        public string OnGetControlLabel(OfficeCommandControl control)
        {
            return _OnGetControlLabel(control);
        }

        /// <summary>
        /// Labels change with the selection. For "ResyncHighChannel" the label contains the channel
        /// name of the selected keys, and it is empty while no EPG provider exists.
        /// </summary>
        private string _OnGetControlLabel(OfficeCommandControl control)
        {
            switch (CMD.TranslateRibbonID(control))
            {
                case "RecordSerie":
                   return GetSelectedKeys(control, false).GetRecordSeriesLabel();
                case "Watch":
                    return GetSelectedKeys(control, false).GetWatchLabel();
                case "ResyncHighChannel":
                    return myDVBProvider != null ? string.Format("Resynchronize {0} High Priority", myDVBProvider.GetChannelName(GetSelectedKeys(control, false))) : string.Empty;
            }

            return string.Empty;
        }

        public virtual void OnButtonClick(OfficeCommandControl control)
        {
            _ButtonClick(control);
        }

        /// <summary>
        /// Runs in two stages. The first switch handles commands that need no selection or
        /// provider. Every other command needs a running provider and selected keys that it
        /// accepts. Except for "Watch" and the early exits, all controls are invalidated at the
        /// end, even after an exception.
        /// </summary>
        private void _ButtonClick(OfficeCommandControl control)
        {
            try
            {
                switch (CMD.TranslateRibbonID(control))
                {
                    case "WatchSettings":
                        {
                            TranscodingDlg dlg = new TranscodingDlg();
                            dlg.ShowDialog(GetParentWindow());
                            return;
                        }
                    case "DVBLinkConfig":
                        {
                            DVBLinkSettingsDlg dlg = new DVBLinkSettingsDlg();

                            if (dlg.ShowDialog(GetParentWindow()) == DialogResult.OK)
                            {
                                // windows dialogs work with windows containers (HWND) which doesn't
                                // have no the same threading model like WPF (or will dissapear)
                                // therefore we need to delete and recreate our proxy on that thread.
                                StartProvider(true);
                                // Dropping the watch provider means the next Watch click creates
                                // it again with the new settings.
                                if (myPlayProvider != null)
                                {
                                    myPlayProvider.Dispose();
                                    myPlayProvider = null;
                                }
                            }
                            return;
                        }
                    case "Resync":
                        {
                            StartProvider(true);
                            return;
                        }
                    case "ResyncHigh":
                        {
                            StartProvider(true, true);
                            return;
                        }
                    default:
                        {
                            // Selection-based commands do nothing until StartProvider has created
                            // the EPG provider.
                            if (myDVBProvider == null)
                            {
                                return;
                            };

                            break;
                        }
                }

                // Collects every selected key: in an explorer the folder key comes first and the
                // selected items' keys follow.
                EpgListingKeys epgKeys = GetSelectedKeys(control, false);

                // When the provider rejects the keys, the controls are refreshed so their disabled
                // state shows the rejection.
                if (!myDVBProvider.CanProcessRequests(epgKeys))
                {
                    InvalidateControl(InvalidateMethod.ALL);
                    return;
                }

                switch (CMD.TranslateRibbonID(control))
                {
                    case "Watch":
                        {
                            // The watch provider is created only on the first Watch click and is
                            // reused until a settings change or Dispose.
                            if (myPlayProvider == null)
                            {
                                myPlayProvider = new DVBLinkWatchProvider(null);
                            }

                            myPlayProvider.Watch(epgKeys);
                        }
                        // Returns before the final invalidation, because watching does not change
                        // what the ribbon shows.
                        return;
                    case "RecordManual":
                        {
                            // epgKeys[0] is the item key in an inspector but the folder key in an
                            // explorer; the dialog starts from a default request for the current
                            // UTC time.
                            ManualRecordingDlg dlg = new ManualRecordingDlg(myDVBProvider.CreateDefaultManualRequest(epgKeys[0], DateTime.UtcNow), myDVBProvider.Channels);
                            if (dlg.ShowDialog(GetParentWindow()) == DialogResult.OK)
                            {
                                myDVBProvider.RecordManual(dlg.Schedule);
                            }
                            break;
                        }
                    case "ResyncHighChannel":
                        {
                            myDVBProvider.ResyncChannel(epgKeys[0], true);
                            break;
                        }
                    case "Record":
                        {
                            myDVBProvider.Record(epgKeys);
                            break;
                        }
                    case "RecordSerie":
                        {
                            // Series recording uses the options the user chose in this control's
                            // combo boxes, cached in the shared map.
                            myDVBProvider.RecordSeries(epgKeys, ourSeriesSettings.Lookup(control));
                            break;
                        }
                    case "ScheduleCancel":
                        {
                            myDVBProvider.RemoveSchedule(epgKeys);
                            break;
                        }
                    case "RecordingCancel":
                        {
                            myDVBProvider.RemoveRecording(epgKeys);
                            break;
                        }
                    case "RecordingDelete":
                        {
                            myDVBProvider.RemoveMediaObject(epgKeys);
                            break;
                        }
                } //Switch
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            // Placed after the catch block, so the ribbon is refreshed whether the command
            // succeeded or threw.
            InvalidateControl(InvalidateMethod.ALL);
        }

        public bool IsRibbonVisible(OfficeCommandControl control)
        {
            return _IsRibbonVisible(control);
        }

        /// <summary>
        /// Shows the ribbon only for calendar items or folders that carry a listing key. "DVBLink
        /// Settings" is checked against the raw control ID and is always visible. Any exception
        /// hides the ribbon.
        /// </summary>
        private bool _IsRibbonVisible(OfficeCommandControl control)
        {
            try
            {
                if (control.ID == "DVBLink Settings")
                {
                    return true;
                }

                // An inspector item is accepted only when its parent folder has a listing key, not
                // the item itself.
                if (control.Inspector != null)
                {
                    using (CalenderItemWrapper itemWrapper = CalenderItemWrapper.Wrap(control.Inspector.CurrentItem))
                    {
                        if (itemWrapper != null)
                        {
                            using (var folderWrapper = itemWrapper.ParentFolder)
                            {
                                return folderWrapper != null ? (folderWrapper.GetFolderListingKey() != null) : false;
                            }
                        }
                    }
                }
                else if (MAPIValidation.IsValidExplorer(control.Explorer))
                {
                    using (var folderWrapper = new MAPIFolderWrapper(control.Explorer.CurrentFolder))
                    {
                        // In an explorer, the current folder alone decides visibility.
                        return folderWrapper.GetFolderListingKey() != null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            return false;
        }

        public virtual bool IsControlEnabled(OfficeCommandControl control)
        {
            return _IsControlEnabled(control);
        }

        /// <summary>
        /// The configuration buttons are always enabled, and resync needs only a connectable
        /// server. Every other command needs a running provider that accepts the selected keys, and
        /// then a command-specific check. Unknown IDs are enabled, and exceptions disable the
        /// control.
        /// </summary>
        private bool _IsControlEnabled(OfficeCommandControl control)
        {
            try
            {
                string ribbonID = CMD.TranslateRibbonID(control.ID);

                switch (ribbonID)
                {
                    case "DVBLinkConfig":
                    case "WatchSettings":
                        return true;
                    case "Resync":
                    case "ResyncHigh":
                        // Checks the connection only; a provider is not required because resync
                        // creates one.
                        return DVBLinkBaseProvider.CanConnect();
                }

                EpgListingKeys epgKeys = GetSelectedKeys(control, false);

                if (myDVBProvider == null || !myDVBProvider.CanProcessRequests(epgKeys))
                {
                    return false;
                }

                switch (ribbonID)
                {
                    case "Watch":
                    case "ResyncHighChannel":
                        return true;
                    case "RecordManual":
                        // Manual recording needs a loaded channel list to offer in the dialog.
                        return myDVBProvider.Channels != null;
                    case "Record":
                        return epgKeys.CanRecord();
                    case "NrOfRecordings":
                        // The option stays editable either when a new series recording is possible
                        // or when the kept count of the existing setting can still change.
                        return epgKeys.CanRecordSeries() || epgKeys.CanChangeNrOfRecordings(ourSeriesSettings.Lookup(control));
                    case "OnlyNew":
                    case "RecordAnyTime":
                        return epgKeys.CanRecordSeries();
                    case "RecordSerie":
                        return epgKeys.CanRecordSeries(ourSeriesSettings.Lookup(control));
                    case "ScheduleCancel":
                        return epgKeys.CanCancelSchedule();
                    case "RecordingCancel":
                        return epgKeys.CanCancelRecording();
                    case "RecordingDelete":
                        return epgKeys.CanDeleteRecording();
                    default:
                        return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            return false;
        }

        public void OnComboBoxSelectionChanged(OfficeCommandControl control, string id, int index)
        {
            _OnComboBoxSelectionChanged(control, id, index);
        }

        /// <summary>
        /// Writes the picked combo value into the cached series setting of this control. Without a
        /// cached setting the selection is ignored. Afterwards the "RecordSerie" controls are
        /// invalidated so their label and enabled state reflect the new options.
        /// </summary>
        private void _OnComboBoxSelectionChanged(OfficeCommandControl control, string id, int index)
        {
            try
            {
                ScheduleSetting setting = ourSeriesSettings.Lookup(control);
                if (setting == null)
                {
                    return;
                }

                switch (CMD.TranslateRibbonID(control))
                {
                    case "NrOfRecordings":
                        // CMD maps the selected item ID back to a number or a flag, for the keep
                        // count and the two boolean options.
                        setting.RecordingsToKeep = CMD.LabelID2Int(control, id);
                        break;
                    case "OnlyNew":
                        setting.IsNewOnly = CMD.LabelID2Bool(control, id);
                        break;
                    case "RecordAnyTime":
                        setting.IsRecordAnyTime = CMD.LabelID2Bool(control, id);
                        break;
                }

                InvalidateCommandControl("RecordSerie");
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }


        public string OnGetSelectedItemID(OfficeCommandControl control)
        {
            return _OnGetSelectedItemID(control);
        }

        /// <summary>
        /// Gives back the item ID matching the cached value, so the combo box shows the current
        /// choice. Outside the three series options, and on error, it returns an empty string.
        /// </summary>
        private string _OnGetSelectedItemID(OfficeCommandControl control)
        {
            try
            {
                ScheduleSetting setting = ourSeriesSettings.Lookup(control);
                if (setting == null)
                {
                    setting = new ScheduleSetting();     // create an unassigned setting - this results in the default values of the ribbon control
                }

                switch (CMD.TranslateRibbonID(control))
                {
                    case "NrOfRecordings":
                        return CMD.TranslateLabelID(control, setting.RecordingsToKeep);
                    case "OnlyNew":
                        return CMD.TranslateLabelID(control, setting.IsNewOnly);
                    case "RecordAnyTime":
                        return CMD.TranslateLabelID(control, setting.IsRecordAnyTime);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            return string.Empty;
        }

        public string OnGetItemLabel(OfficeCommandControl control, int index)
        {
            return _OnGetItemLabel(control, index);
        }

        /// <summary>
        /// The "RecordAnyTime" list has two entries: index 0 is the fixed "Anytime" label, and the
        /// other label comes from the selection.
        /// </summary>
        private string _OnGetItemLabel(OfficeCommandControl control, int index)
        {
            try
            {
                string ribbonID = CMD.TranslateRibbonID(control);

                if (ribbonID == "RecordAnyTime")
                {
                    if (index == 0)
                    {
                        return "Anytime";
                    }
                    else
                    {
                        // Uses single-selection keys, so with several items selected in an
                        // explorer the key set is empty.
                        return GetSelectedKeys(control, true).GetRecordAnyTimeLabel(index);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }

            return string.Empty;
        }

        public string OnGetItemID(OfficeCommandControl control, int index)
        {
            return _OnGetItemID(control, index);
        }

        /// <summary>
        /// Index 0 maps to the true item ID and index 1 to false, matching the labels from
        /// _OnGetItemLabel.
        /// </summary>
        private string _OnGetItemID(OfficeCommandControl control, int index)
        {
            string ribbonID = CMD.TranslateRibbonID(control);

            if (ribbonID == "RecordAnyTime")
            {
                return CMD.TranslateLabelID(control, index == 0);
            }

            return string.Empty;
        }

        public int OnGetItemCount(OfficeCommandControl control)
        {
            return _OnGetItemCount(control);
        }

        private int _OnGetItemCount(OfficeCommandControl control)
        {
            string ribbonID = CMD.TranslateRibbonID(control.ID);
            if (ribbonID == "RecordAnyTime")
            {
                // Only "RecordAnyTime" has list items: "Anytime" and the selection-specific
                // alternative.
                return 2;
            }

            return 0;
        }

        public virtual void OnComboBoxTextChanged(OfficeCommandControl control, string text)
        {
        }

        public virtual void OnEditBoxTextChanged(OfficeCommandControl control, string text)
        {
        }

        /// <summary>
        /// Builds the key set for a control. An inspector gives at most the current item's key. An
        /// explorer gives keys only when its current folder has a listing key: the folder key when
        /// singleSelOnly is false, then one key per selected calendar item. Errors are logged and
        /// the keys gathered so far are returned.
        /// </summary>
        private EpgListingKeys GetSelectedKeys(OfficeCommandControl control, bool singleSelOnly)
        {
            EpgListingKeys result = new EpgListingKeys();
            try
            {
                if (control.Inspector != null)
                {
                    using (CalenderItemWrapper itemWrapper = CalenderItemWrapper.Wrap(control.Inspector.CurrentItem))
                    {
                        if (itemWrapper != null)
                        {
                            EpgListingKey key = itemWrapper.GetListingKey();
                            if (key != null)
                            {
                                result.Add(key);
                            }
                        }
                    }
                }
                else if (MAPIValidation.IsValidExplorer(control.Explorer))
                {
                    EpgListingKey folderKey = null;
                    using (var folderWrapper = new MAPIFolderWrapper(control.Explorer.CurrentFolder))
                    {
                        folderKey = folderWrapper.GetFolderListingKey();
                    }

                    // Items in folders without a listing key are ignored, so the result stays
                    // empty there.
                    if (folderKey != null)
                    {
                        if (!singleSelOnly)
                        {
                            result.Add(folderKey);
                        }
                        else
                        {
                            // In single-selection mode, two or more selected items return an empty
                            // set, and the folder key is never added.
                            if (control.Explorer.Selection.Count > 1)
                            {
                                return result;
                            }
                        }
                        // Example: three selected items in a listing folder with singleSelOnly
                        // false give the folder key plus up to three item keys, since items
                        // without a key are skipped.
                        foreach (var selItem in control.Explorer.Selection)
                        {
                            using (var itemWrapper = CalenderItemWrapper.Wrap(selItem))
                            {
                                if (itemWrapper != null)
                                {
                                    EpgListingKey key = itemWrapper.GetListingKey();
                                    if (key != null)
                                    {
                                        result.Add(key);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            return result;
        }

        /// <summary>
        /// Refreshes only the controls that depend on the selection.
        /// </summary>
        public virtual void OnBeforeFirstActivate(object item)
        {
            try
            {
                InvalidateControl(InvalidateMethod.SELECTION);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Several ribbon controls can map to one command, so every matching entry is invalidated.
        /// </summary>
        void InvalidateCommandControl(string command)
        {
            foreach (CMDType cmd in CMD.ourCommands.Values)
            {
                if (cmd.CMD == command)
                {
                    InvalidateControl(cmd.RibbonCommand);
                }
            }
        }

        /// <summary>
        /// ALL invalidates every registered control; any other method invalidates only the controls
        /// registered with that method.
        /// </summary>
        void InvalidateControl(InvalidateMethod method)
        {
            foreach (CMDType cmd in CMD.ourCommands.Values)
            {
                if (method == InvalidateMethod.ALL ||
                    cmd.Method == method)
                {
                    InvalidateControl(cmd.RibbonCommand);
                }
            }
        }


        public virtual void OnItemSend(object item, ref bool bCancel)
        {

        }

        public virtual void OnItemSendDone(object item)
        {

        }

        /// <summary>
        /// Starting always stops the previous timer first, so a restart creates a new timer and the
        /// one-minute wait begins again.
        /// </summary>
        private void StartStopSyncTimer(bool start)
        {
            if (start)
            {
                StartStopSyncTimer(false);

                if (mySyncTimer == null)
                {
                    mySyncTimer = new System.Windows.Threading.DispatcherTimer();
                    mySyncTimer.Tick += new EventHandler(OnSyncTimer);
                    mySyncTimer.Interval = new TimeSpan(0, 0, 1, 0, 0);
                    mySyncTimer.Start();
                }
            }
            else
            {
                if (mySyncTimer != null)
                {
                    mySyncTimer.Stop();
                    // Unsubscribing lets the dropped timer raise no further ticks against this
                    // handler.
                    mySyncTimer.Tick -= OnSyncTimer;
                    mySyncTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs the overridable Close hook first, then logs and releases all resources.
        /// </summary>
        public void OnClose()
        {
            Close();
            Logger.LogInfo("Exit");
            Dispose();
        }

        /// <summary>
        /// Releases the timer, both providers and the tray icon. It also clears and nulls the
        /// shared static series map, which affects every other instance. Fields are set to null, so
        /// a second call finds nothing left to release.
        /// </summary>
        public void Dispose()
        {
            StartStopSyncTimer(false);

            if (myApplication != null)
            {
                myApplication = null;
            }
            if (myDVBProvider != null)
            {
                myDVBProvider.Dispose();
                myDVBProvider = null;
            }
            if (myPlayProvider != null)
            {
                myPlayProvider.Dispose();
                myPlayProvider = null;
            }
            myMenuShowBalloons = null;

            Logger.FreeTrayIcon();

            if (ourSeriesSettings != null)
            {
                ourSeriesSettings.Clear();
                ourSeriesSettings = null;
            }
        }

        /// <summary>
        /// Runs every minute and restarts the provider once the configured reload interval has
        /// passed since the last sync. Ticks are skipped while the provider is busy, and a reload
        /// interval of zero or less turns automatic syncs off.
        /// </summary>
        private void OnSyncTimer(object sender, EventArgs args)
        {
            if ((null != myDVBProvider) &&
                myDVBProvider.IsBusy())
            {
                return;
            }

            if (DVBLinkBaseProvider.CanConnect() &&
                Properties.Settings.Default.ReloadEpgMinutes > 0)
            {
                // LastSync is compared with UtcNow. Example: LastSync 08:00 UTC with
                // ReloadEpgMinutes 90 gives 09:30, so the first tick after 09:30 UTC resyncs.
                DateTime earliestStart = Properties.Settings.Default.LastSync.AddMinutes(Properties.Settings.Default.ReloadEpgMinutes);
                if (DateTime.UtcNow > earliestStart)
                {
                    DateTime lastSyncLocal = Properties.Settings.Default.LastSync.ToLocalTime();
                    Logger.LogInfo("Executing Sync Timer. Prev.sync:" + lastSyncLocal.ToShortDateString() + " " + lastSyncLocal.ToLongTimeString());

                    StartProvider(true);
                }
            }
        }

        /// <summary>
        /// Recreates or keeps the EPG provider and loads channels into the root folder. bRestart
        /// false keeps an existing provider. highPrio is passed to the channel load.
        /// </summary>
        private void StartProvider(bool bRestart, bool highPrio = false)
        {
            try
            {
                // force a recaching for any select on the ribbon
                if (ourSeriesSettings != null)
                {
                    // Clearing the cached series settings forces them to be cached again for any
                    // later ribbon selection.
                    ourSeriesSettings.Clear();
                }

                if (myApplication == null)
                {
                    return;
                }

                AddinImpl.License.LicenseChecker checker = new License.LicenseChecker();

                // A failed license check clears the application reference, so every later call
                // returns at the null check above.
                if (!checker.IsLicenseValid(true))
                {
                    myApplication = null;
                    return;
                }

                if (myDVBProvider != null)
                {
                    // OnFolderSwitch passes false, so switching folders starts a provider only
                    // when none exists.
                    if (!bRestart)
                    {
                        return;
                    }
                    myDVBProvider.Dispose();
                    myDVBProvider = null;
                }

                // Without a connectable server the old provider stays disposed and no new one is
                // created, leaving selection commands disabled.
                if (DVBLinkBaseProvider.CanConnect())
                {
                    myDVBProvider = new DVBLinkEpgProvider(null);

                    Outlook.MAPIFolder rootFolder = GetRootFolder();

                    // The sync timer runs only when a root folder was resolved.
                    if (rootFolder != null)
                    {
                        StartStopSyncTimer(true);

                        if (FirstStart)
                        {
                            FirstStart = false;

                            // On the very first start, without LoadEpgOnStart and without a
                            // restart request, the channel load is called with two true flags. It
                            // then returns before the ribbon is invalidated.
                            if (!Properties.Settings.Default.LoadEpgOnStart &&
                                !bRestart)
                            {
                                myDVBProvider.GetChannels(true, true, rootFolder);
                                return;
                            }
                        }

                        // Every other start runs the regular channel load with the given priority.
                        myDVBProvider.GetChannels(rootFolder, highPrio);
                       
                    }
                }

                // Also reached when no provider could be created, so controls refresh to their
                // disabled state.
                InvalidateControl(InvalidateMethod.ALL);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Resolves the configured store and entry IDs to a folder. When the stored key is not
        /// valid it falls back to the default calendar folder.
        /// </summary>
        private Outlook.MAPIFolder GetRootFolder()
        {
            try
            {
                MAPIKey mk;
                mk.entryID = Properties.Settings.Default.RootFolder;
                mk.storeID = Properties.Settings.Default.RootStorage;

                if (mk.Valid)
                {
                    return myApplication.Session.GetFolderFromID(mk.entryID, mk.storeID);
                }
                else
                    return myApplication.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
            }
            catch (Exception e)
            {
                // Logs a hint to check the root folder option and returns null, which makes
                // StartProvider skip the timer and the channel load.
                Logger.Log(e, " Check root folder settings (Options Tab)");
            }
            return null;
        }

        #endregion

        #region Events
        /// <summary>
        /// Only controls registered as selection-dependent are refreshed.
        /// </summary>
        internal void OnSelectionChange(Outlook.Explorer explorer)
        {
            try
            {
                InvalidateControl(InvalidateMethod.SELECTION);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        internal void OnFolderSwitch(Outlook.Explorer explorer)
        {
            try
            {
                // Starts the provider only if none exists yet, then refreshes the ribbon.
                StartProvider(false);
                InvalidateControl(null);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        #endregion

    }
}
