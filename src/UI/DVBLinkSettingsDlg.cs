/*
 * Builds a three-tab settings form in code, fills it from Properties.Settings.Default, and writes
 * every field back and saves only when OK is clicked. Reading channels creates a
 * DVBLinkEpgProvider with the entered server and credentials and passes the dialog itself as the
 * IDataProvider, so replies come back through DataProcessing or ErrorProcessing, which move to the
 * UI thread with BeginInvoke. The checked list and myChannels share one index: item i of the list
 * is channel i, and that is how unchecked items become disabled EPG channel ids. Restore reloads
 * the fields and drops the read list, and closing the form disposes any provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using AddinImpl.Provider;
using AddinImpl.Utils;
using DVBLink_for_Outlook;
using Mobile = DVBLink.Mobile;
using Outlook = Microsoft.Office.Interop.Outlook;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl.UI
{
    /// <summary>
    /// The add-in settings: the DVBLink server and credentials, the channels to synchronise, the
    /// root calendar folder and the sync and logging options. OK saves them; Cancel keeps the
    /// stored settings. Backup and Restore write or read all settings to or from a file.
    /// </summary>
    public class DVBLinkSettingsDlg : BaseForm, Mobile.IDataProvider
    {
        private TabControl myTabControl;
        private TextBox myServerTextBox;
        private NumericUpDown myPortNumeric;
        private TextBox myUserTextBox;
        private TextBox myPasswordTextBox;
        private Button myLoadChannelsButton;
        private Label myChannelStatusLabel;
        private CheckedListBox myChannelsListBox;
        private Button myRootFolderButton;
        private Label myRootFolderLabel;
        private NumericUpDown myReloadEpgNumeric;
        private CheckBox myLoadEpgOnStartCheckBox;
        private TextBox myLogFileTextBox;
        private CheckBox myShowMessageBoxCheckBox;
        private CheckBox myShowBalloonCheckBox;
        private Button myBackupButton;
        private Button myRestoreButton;
        private Button myOkButton;
        private Button myCancelButton;

        /// <summary>
        /// The folder's entry id and store id, which GetFolderFromID needs together; they change
        /// only through the folder picker or a reload and are saved as they stand on OK.
        /// </summary>
        private string myRootFolder;
        private string myRootStorage;
        private List<Mobile.Channel> myChannels; // shown channels, null until read from the server
        /// <summary>
        /// The provider of the latest channel request; a new request disposes the previous one, and
        /// OnFormClosed disposes the last.
        /// </summary>
        private DVBLinkEpgProvider myProvider;

        /// <summary>
        /// Shows the stored settings.
        /// </summary>
        public DVBLinkSettingsDlg()
        {
            InitializeComponent();
            _LoadFields();
        }

        /// <summary>
        /// Lays out the controls at fixed pixel positions, with rows 30 pixels apart (16, 46, 76,
        /// 106); Cancel closes the form through its DialogResult without running OkButton_Click, so
        /// nothing is saved.
        /// </summary>
        private void InitializeComponent()
        {
            TabPage server = new TabPage("Server") { Name = "serverTabPage" };
            myServerTextBox = _AddRow(server, new TextBox { Name = "serverTextBox" }, "Server:", 16);
            myPortNumeric = _AddRow(server, new NumericUpDown { Name = "portNumeric", Maximum = ushort.MaxValue }, "Port:", 46);
            myUserTextBox = _AddRow(server, new TextBox { Name = "userTextBox" }, "User name:", 76);
            myPasswordTextBox = _AddRow(server, new TextBox { Name = "passwordTextBox", UseSystemPasswordChar = true }, "Password:", 106);

            TabPage channels = new TabPage("Channels") { Name = "channelsTabPage" };
            myLoadChannelsButton = new Button { Name = "loadChannelsButton", Text = "Read channels", Location = new Point(12, 12), Width = 110 };
            myLoadChannelsButton.Click += LoadChannelsButton_Click;
            myChannelStatusLabel = new Label { Name = "channelStatusLabel", Location = new Point(130, 17), Size = new Size(250, 20) };
            myChannelsListBox = new CheckedListBox { Name = "channelsListBox", Location = new Point(12, 44), Size = new Size(368, 190), CheckOnClick = true };
            channels.Controls.AddRange(new Control[] { myLoadChannelsButton, myChannelStatusLabel, myChannelsListBox });

            TabPage options = new TabPage("Options") { Name = "optionsTabPage" };
            myRootFolderButton = new Button { Name = "rootFolderButton", Text = "Root folder...", Location = new Point(12, 12), Width = 110 };
            myRootFolderButton.Click += RootFolderButton_Click;
            myRootFolderLabel = new Label { Name = "rootFolderLabel", Location = new Point(130, 17), Size = new Size(250, 20) };
            options.Controls.AddRange(new Control[] { myRootFolderButton, myRootFolderLabel });
            myReloadEpgNumeric = _AddRow(options, new NumericUpDown { Name = "reloadEpgNumeric", Maximum = 100000 }, "Reload EPG (min):", 46);
            myLoadEpgOnStartCheckBox = _AddCheckBox(options, "loadEpgOnStartCheckBox", "Load EPG on start", 76);
            myLogFileTextBox = _AddRow(options, new TextBox { Name = "logFileTextBox" }, "Log file:", 106);
            myShowMessageBoxCheckBox = _AddCheckBox(options, "showMessageBoxCheckBox", "Show errors in a message box", 136);
            myShowBalloonCheckBox = _AddCheckBox(options, "showBalloonCheckBox", "Show balloon tips", 166);

            myTabControl = new TabControl { Name = "settingsTabControl", Location = new Point(8, 8), Size = new Size(400, 270) };
            myTabControl.TabPages.AddRange(new TabPage[] { server, channels, options });

            myBackupButton = new Button { Name = "backupButton", Text = "Backup...", Location = new Point(8, 288) };
            myBackupButton.Click += BackupButton_Click;
            myRestoreButton = new Button { Name = "restoreButton", Text = "Restore...", Location = new Point(89, 288) };
            myRestoreButton.Click += RestoreButton_Click;
            myOkButton = new Button { Name = "okButton", Text = "OK", Location = new Point(252, 288) };
            myOkButton.Click += OkButton_Click;
            myCancelButton = new Button { Name = "cancelButton", Text = "Cancel", Location = new Point(333, 288), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { myTabControl, myBackupButton, myRestoreButton, myOkButton, myCancelButton });
            InitDialog("DVBLinkSettingsDlg", "DVBLink Settings", new Size(416, 322), myOkButton, myCancelButton);
        }

        /// <summary>
        /// Puts the label at x 12, three pixels lower than the control so the texts line up, and
        /// the control at x 130 with width 250; the label is named after the control, so
        /// "serverTextBox" gives "serverTextBoxLabel".
        /// </summary>
        private static T _AddRow<T>(TabPage page, T control, string label, int y) where T : Control
        {
            page.Controls.Add(new Label { Name = control.Name + "Label", Text = label, Location = new Point(12, y + 3), AutoSize = true });
            control.Location = new Point(130, y);
            control.Width = 250;
            page.Controls.Add(control);
            return control;
        }

        private static CheckBox _AddCheckBox(TabPage page, string name, string text, int y)
        {
            CheckBox box = new CheckBox { Name = name, Text = text, Location = new Point(12, y), AutoSize = true };
            page.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Fills the fields from the stored settings.
        /// </summary>
        private void _LoadFields()
        {
            Properties.Settings settings = Properties.Settings.Default;
            myServerTextBox.Text = settings.DVBLinkServer;
            myPortNumeric.Value = settings.StreamingPort;
            myUserTextBox.Text = settings.UserName;
            // The stored password is passed through SimpleCrypt's Decrypt, the counterpart of the
            // Encrypt call that OK uses to store it.
            myPasswordTextBox.Text = new License.SimpleCrypt().Decrypt(settings.Password);
            myRootFolder = settings.RootFolder;
            myRootStorage = settings.RootStorage;
            myRootFolderLabel.Text = string.Empty;
            try
            {
                // The folder name is looked up only when both ids are set; a failed lookup is
                // logged and leaves the label empty, while the ids are kept and saved again on OK.
                if (!string.IsNullOrEmpty(myRootFolder) && !string.IsNullOrEmpty(myRootStorage))
                {
                    myRootFolderLabel.Text = Globals.ThisAddIn.Application.Session.GetFolderFromID(myRootFolder, myRootStorage).Name;
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, " Check root folder settings (Options Tab)");
            }
            // Setting a NumericUpDown outside its range throws, so the stored minutes are clamped
            // to 0..100000 first: -5 shows 0 and 250000 shows 100000.
            myReloadEpgNumeric.Value = Math.Min(myReloadEpgNumeric.Maximum, Math.Max(0, settings.ReloadEpgMinutes));
            myLoadEpgOnStartCheckBox.Checked = settings.LoadEpgOnStart;
            myLogFileTextBox.Text = settings.LogFile;
            myShowMessageBoxCheckBox.Checked = settings.ShowMessageBox;
            myShowBalloonCheckBox.Checked = settings.ShowBalloon;
        }

        private void LoadChannelsButton_Click(object sender, EventArgs e)
        {
            string server = myServerTextBox.Text.Trim();
            // This cast cannot overflow, since the numeric's Maximum is ushort.MaxValue and its
            // Minimum keeps the default of 0.
            ushort port = (ushort)myPortNumeric.Value;
            if (!DVBLinkBaseProvider.CanConnect(server, port))
            {
                myChannelStatusLabel.Text = "Enter the server name and port";
                return;
            }
            if (myProvider != null)
            {
                myProvider.Dispose();
            }
            // The provider hands its replies to this dialog (IDataProvider) through the UI
            // thread's synchronization context.
            myProvider = new DVBLinkEpgProvider(new DVBLinkParams(server, port, myUserTextBox.Text, myPasswordTextBox.Text), this);
            myChannelStatusLabel.Text = "Reading channels...";
            myProvider.GetChannels(new Mobile.ChannelsRequest(true));
        }

        /// <summary>
        /// Receives the server's channel list and shows each channel with a check; channels
        /// disabled so far are unchecked.
        /// </summary>
        public void DataProcessing(string command, object result_data)
        {
            // A reply from another thread is queued onto the UI thread with the same arguments,
            // and this call returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, object>(DataProcessing), command, result_data);
                return;
            }
            // A result that is not a channel list is ignored and leaves the shown list as it was.
            Mobile.Channels channels = result_data as Mobile.Channels;
            if (channels == null)
            {
                return;
            }
            // The disabled ids are taken before myChannels is replaced: on the first read they are
            // the stored ones, on a later read the current unchecked items, so reading again keeps
            // the user's unchecked choices.
            StringCollection disabled = _DisabledChannels();
            myChannels = new List<Mobile.Channel>();
            myChannelsListBox.Items.Clear();
            // Channels without an EPG id or a name are never synchronised (DVBLinkEpgProvider).
            foreach (Mobile.Channel chan in channels)
            {
                if (!string.IsNullOrEmpty(chan.EpgChannelID) && !string.IsNullOrEmpty(chan.Name))
                {
                    myChannels.Add(chan);
                    // A channel starts checked unless its EPG id is in the disabled set; with no
                    // stored set (null) every channel is checked.
                    myChannelsListBox.Items.Add(chan.Name, disabled == null || !disabled.Contains(chan.EpgChannelID));
                }
            }
            myChannelStatusLabel.Text = string.Format("{0} channels", myChannels.Count);
        }

        /// <summary>
        /// Shows a connection or credential error with its status.
        /// </summary>
        public void ErrorProcessing(string command, Mobile.ResultStatus error)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, Mobile.ResultStatus>(ErrorProcessing), command, error);
                return;
            }
            // The exception message is appended only when the status carries one.
            myChannelStatusLabel.Text = "Error: " + error.Status.ToString() + (error.ex != null ? " (" + error.ex.Message + ")" : string.Empty);
        }

        /// <summary>
        /// The EPG channel ids of the unchecked channels once the list was read, otherwise the
        /// stored ones.
        /// </summary>
        private StringCollection _DisabledChannels()
        {
            // Before a list is read, or after Restore, the stored collection is returned as it is,
            // so OK saves it back unchanged.
            if (myChannels == null)
            {
                return Properties.Settings.Default.DisabledChannels;
            }
            StringCollection disabled = new StringCollection();
            // Relies on the list items being in myChannels order, as DataProcessing adds them
            // together: channels A, B and C with B unchecked give a collection holding only B's
            // EPG id.
            for (int i = 0; i < myChannels.Count; i++)
            {
                if (!myChannelsListBox.GetItemChecked(i))
                {
                    disabled.Add(myChannels[i].EpgChannelID);
                }
            }
            return disabled;
        }

        private void RootFolderButton_Click(object sender, EventArgs e)
        {
            // PickFolder returns null when the user cancels, which keeps the previous folder.
            Outlook.MAPIFolder folder = Globals.ThisAddIn.Application.Session.PickFolder();
            if (folder != null)
            {
                myRootFolder = folder.EntryID;
                myRootStorage = folder.StoreID;
                myRootFolderLabel.Text = folder.Name;
            }
        }

        private void BackupButton_Click(object sender, EventArgs e)
        {
            new BackupRestoreConfiguration().Backup();
        }

        private void RestoreButton_Click(object sender, EventArgs e)
        {
            // The fields are refreshed only when Restore reports that settings were read.
            if (new BackupRestoreConfiguration().Restore())
            {
                // The restored disabled channels apply to the list when it is read again.
                myChannels = null;
                myChannelsListBox.Items.Clear();
                _LoadFields();
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.DVBLinkServer = myServerTextBox.Text.Trim();
            settings.StreamingPort = (ushort)myPortNumeric.Value;
            settings.UserName = myUserTextBox.Text;
            // Stored encrypted, matching the Decrypt call in _LoadFields.
            settings.Password = new License.SimpleCrypt().Encrypt(myPasswordTextBox.Text);
            settings.DisabledChannels = _DisabledChannels();
            settings.RootFolder = myRootFolder;
            settings.RootStorage = myRootStorage;
            settings.ReloadEpgMinutes = (int)myReloadEpgNumeric.Value;
            settings.LoadEpgOnStart = myLoadEpgOnStartCheckBox.Checked;
            settings.LogFile = myLogFileTextBox.Text;
            settings.ShowMessageBox = myShowMessageBoxCheckBox.Checked;
            settings.ShowBalloon = myShowBalloonCheckBox.Checked;
            settings.Save();
            // Setting DialogResult on a modal form closes it and reports OK to the caller.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Stops a running channel request.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The field is cleared after disposing, so the provider is disposed once.
            if (myProvider != null)
            {
                myProvider.Dispose();
                myProvider = null;
            }
            base.OnFormClosed(e);
        }
    }
}
