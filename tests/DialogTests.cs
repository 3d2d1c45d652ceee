using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AddinImpl.License;
using DVBLink.Mobile;
using Xunit;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>
    /// Jobs 7 and 13 and the refused credentials: the manual recording dialog and the DVBLink
    /// settings dialog, driven through their own controls and OK buttons.
    /// </summary>
    public class DialogTests
    {
        /// <summary>Enters a manual recording in the open dialog, presses OK, checks the appointment and the server's schedule.</summary>
        static Tuple<ManualSchedule, string> _RecordManual(AddInSession session, string channel, string title, DateTime start, params DayOfWeek[] days)
        {
            // The same invariant-culture text goes to both the date picker and the time picker, so
            // the commands read the same on any machine culture.
            string time = start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            // Each "set" names a control and then its value; the 45 minutes set here are what both
            // the appointment Duration and the schedule's 45 * 60 seconds are checked against
            // below.
            foreach (string set in new[] { "titleTextBox " + title, "startDatePicker " + time, "startTimePicker " + time, "durationNumeric 45" })
                session.Run("set " + set);
            // The checkbox names are built from the day: DayOfWeek.Monday becomes "mondayCheckBox
            // true", for example.
            foreach (DayOfWeek day in days)
                session.Run("set " + day.ToString().ToLowerInvariant() + "CheckBox true");
            Assert.Equal("pressed okButton", session.Run("press okButton"));
            // The appointment is added in the background after OK, so this polls until it exists;
            // only then can Single below succeed.
            session.WaitUntil(() => session.Appointments(channel).Any(a => a.Subject == title), title + " in " + channel);
            var item = session.Appointments(channel).Single(a => a.Subject == title);
            // start comes from DateTime.Today, so its Kind is Local, and ToUniversalTime and the
            // DateTimeOffset below both use the machine's local offset.
            Assert.Equal(start.ToUniversalTime(), item.StartUTC);
            Assert.Equal(45, item.Duration);
            Assert.Contains("ManualRecording", item.Categories);
            ManualSchedule manual = session.Server.Schedules.Single(s => s.Manual != null && s.Manual.Title == title).Manual;
            Assert.Equal(new DateTimeOffset(start).ToUnixTimeSeconds(), manual.StartTime);
            Assert.Equal(45 * 60, manual.Duration);
            return Tuple.Create(manual, item.Categories);
        }

        [Fact]
        public void ManualRecordingDialogAddsTheEnteredScheduleAndItsAppointment()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                session.Run("select \"" + AddInSession.CalendarPath + "/BBC One\"");
                DateTime tomorrow = DateTime.Today.AddDays(1);

                // A one-off on another channel than the folder's.
                Assert.Contains("channelComboBox: \"BBC One\"", session.Run("click btnRecordManual"));
                session.Run("set channelComboBox Kids Three");
                var once = _RecordManual(session, "Kids Three", "Kids Special", tomorrow.AddHours(21).AddMinutes(30));
                Assert.Equal("kids3.example", once.Item1.ChannelID);
                // A DayMask of 0 marks a one-off recording, and its appointment must not get the
                // series category.
                Assert.Equal(0, once.Item1.DayMask);
                Assert.DoesNotContain("RecordSeries", once.Item2);

                // A repeating one on the folder's channel, its first day among the chosen ones.
                Assert.Contains("channelComboBox: \"BBC One\"", session.Run("click btnRecordManual"));
                session.Run("set recordingsToKeepNumeric 2");
                DayOfWeek[] days = { tomorrow.DayOfWeek, tomorrow.AddDays(3).DayOfWeek };
                var weekly = _RecordManual(session, "BBC One", "Early Show", tomorrow.AddHours(6), days);
                Assert.Equal("bbc1.uk", weekly.Item1.ChannelID);
                // DayMask sets bit n for the DayOfWeek with value n, Sunday being 0: Tuesday (2)
                // and Friday (5) give 4 | 32 = 36.
                Assert.Equal((1 << (int)days[0]) | (1 << (int)days[1]), weekly.Item1.DayMask);
                Assert.Equal(2, weekly.Item1.RecordingsToKeep);
                Assert.Contains("RecordSeries", weekly.Item2);
                Assert.DoesNotContain("RecordingCanceled", weekly.Item2);
            }
        }

        static int _Count(AddInSession session, string path)
        {
            // -1 tells a folder that does not exist apart from an existing one that has no items.
            return session.Invoke(() => session.Folder(path) == null ? -1 : session.Folder(path).Items.Count);
        }

        [Fact]
        public void SettingsDialogStoresTheSettingsAndRestartsTheSyncWithoutSkippedChannels()
        {
            using (var session = new AddInSession(configure: s => { s.DVBLinkServer = ""; s.StreamingPort = 0; }, serverUser: "tv", serverPassword: "secret"))
            {
                session.Run("click btnDVBLinkConfig");
                foreach (string set in new[] { "serverTextBox 127.0.0.1", "portNumeric " + session.Port, "userTextBox tv", "passwordTextBox secret", "settingsTabControl Channels" })
                    session.Run("set " + set);
                session.Run("press loadChannelsButton");
                // The channels load in the background, so this polls the dialog until the status
                // label shows the count.
                session.WaitForDialog("channelStatusLabel: \"3 channels\"");
                // The answer lists every channel's check state after Channel Two is unchecked.
                Assert.Equal("channelsListBox = [x] BBC One, [ ] Channel Two, [x] Kids Three", session.Run("check channelsListBox Channel Two false"));
                session.Run("set settingsTabControl Options");
                // The root folder button opens a folder picker, and its own OK button returns to
                // the settings dialog with the chosen folder in rootFolderLabel.
                Assert.Contains("FolderPickerForm", session.Run("press rootFolderButton"));
                session.Run("set folderList Personal Folders");
                session.Run("press okButton");
                session.Run("set reloadEpgNumeric 30");
                session.Run("set loadEpgOnStartCheckBox false");
                Assert.Contains("rootFolderLabel: \"Personal Folders\"", session.Run("dialog"));
                Assert.Equal("pressed okButton", session.Run("press okButton"));

                // RootFolder keeps the folder's EntryID and not its path.
                string rootID = session.Folder("Personal Folders").EntryID;
                session.Invoke(() =>
                {
                    Settings s = Settings.Default;
                    // The values are compared as arrays so that one failure shows them all;
                    // StreamingPort is cast to int because a boxed ushort never equals a boxed
                    // int.
                    Assert.Equal(new object[] { "127.0.0.1", session.Port, "tv", rootID, 30, false },
                        new object[] { s.DVBLinkServer, (int)s.StreamingPort, s.UserName, s.RootFolder, s.ReloadEpgMinutes, s.LoadEpgOnStart });
                    // The password is stored encrypted: it differs from the typed text and
                    // decrypts back to it with SimpleCrypt.
                    Assert.NotEqual("secret", s.Password);
                    Assert.Equal("secret", new SimpleCrypt().Decrypt(s.Password));
                    // Unchecked channels are stored by channel id and not by name.
                    Assert.Equal(new[] { "two.example" }, s.DisabledChannels.Cast<string>());
                });

                // OK restarted the provider: the guide goes under the new root, without Channel Two.
                session.WaitUntil(() => _Count(session, "Personal Folders/BBC One") >= 6 && _Count(session, "Personal Folders/Kids Three") >= 6, "the guide under the new root");
                Assert.Equal(-1, _Count(session, "Personal Folders/Channel Two"));
                // -1 here proves that the channel folders under the old root were never made after
                // the restart.
                Assert.Equal(-1, _Count(session, AddInSession.CalendarPath + "/BBC One"));
            }
        }

        [Fact]
        public void RefusedCredentialsAreLoggedAndShownInTheChannelList()
        {
            // The wrong password is encrypted just as the dialog stores it, so the refusal comes
            // from the server and not from reading the setting.
            Action<Settings> wrongPassword = s =>
            {
                s.UserName = "tv";
                s.Password = new SimpleCrypt().Encrypt("wrong");
            };
            using (var session = new AddInSession(configure: wrongPassword, serverUser: "tv", serverPassword: "secret"))
            {
                session.Run("select \"" + AddInSession.CalendarPath + "\"");
                // The server refuses get_channels, which the add-in logs with the NotAuthorized
                // tag; no channel folder is made.
                session.WaitUntil(() => session.Log().Contains("[NotAuthorized call:get_channels]"), "the refusal in the log");
                Assert.Equal(-1, _Count(session, AddInSession.CalendarPath + "/BBC One"));

                // Without credentials the dialog's channel list shows the refusal.
                session.Run("click btnDVBLinkConfig");
                // A "set" with no value clears the text box, so the channel list is asked for
                // without any credentials.
                foreach (string set in new[] { "userTextBox", "passwordTextBox", "settingsTabControl Channels" })
                    session.Run("set " + set);
                session.Run("press loadChannelsButton");
                // The status label shows the error, and the answer must not list any channel.
                Assert.DoesNotContain("BBC One", session.WaitForDialog("channelStatusLabel: \"Error: NotAuthorized"));
                // Cancel closes the dialog without storing the cleared credentials.
                session.Run("press cancelButton");
            }
        }
    }
}
