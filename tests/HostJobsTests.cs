using System;
using System.IO;
using System.Reflection;
using AddinImpl;
using AddinImpl.Provider;
using AddinImpl.UI;
using AddinImpl.Utils;
using Xunit;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 15, 17 and 18: the tray icon, the log file and message boxes, and the exit.</summary>
    public class HostJobsTests
    {
        /// <summary>
        /// The field is looked up as static or instance, non-public; owner is null for a static
        /// field.
        /// </summary>
        static object Field(Type type, object owner, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(owner);
        }

        static TrayIconAnimate Tray()
        {
            // The tray icon is held in a static field of Logger, which is null again once the
            // add-in has quit.
            return (TrayIconAnimate)Field(typeof(Logger), null, "ourTrayIcon");
        }

        [Fact]
        public void TrayIconShowsWhileWorkIsQueuedAndItsMenuCancelsAndTogglesBalloons()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                Assert.Contains("visible: True", session.Run("tray"));
                // Straight after Sync the background workers are still queued, which keeps the
                // icon shown.
                Assert.True(session.Invoke(() => Tray().HasProcessingSrc()), "the workers are queued");

                Assert.Contains("Cancel Processing", session.Run("tray-click Cancel Processing"));
                // Cancelling empties the queue, and the icon must then hide within 10 seconds.
                session.WaitUntil(() => !Tray().HasProcessingSrc() && !Tray().Visible, "the tray icon to hide after the cancel", 10);
                Assert.Contains("Processing Cancel", session.Log());

                // AddInSession turns ShowBalloon off, so the menu item starts unchecked and one
                // click checks it.
                Assert.Contains("[ ] Display balloon text", session.Run("tray"));
                session.Run("tray-click Display balloon text");
                Assert.True(session.Invoke(() => Settings.Default.ShowBalloon));
                Assert.Contains("[x] Display balloon text", session.Run("tray"));
            }
        }

        [Fact]
        public void LogFileGetsTheMessagesAndErrorsShowAMessageBox()
        {
            // No server is started, so the channel request fails; with ShowMessageBox on, that
            // error also opens a message box.
            using (var session = new AddInSession(withServer: false, configure: s => s.ShowMessageBox = true))
            {
                session.Run("select \"" + AddInSession.CalendarPath + "\"");
                session.WaitForDialog("dialog \"DVBLink for Outlook\"");
                string log = session.Log();
                Assert.Contains("[Info] Waiting for channels", log);
                Assert.Contains("[Error]", log);
                session.Run("press OK");

                // A log file that cannot be written is dropped from the settings, with a message.
                session.Invoke(() => { Settings.Default.LogFile = Path.GetTempPath(); Settings.Default.Save(); });
                // The resync makes the add-in write to the log, which finds the folder unwritable.
                session.Run("click btnResync");
                session.WaitForDialog("Can't write to log file:" + Path.GetTempPath());
                Assert.Equal("", session.Invoke(() => Settings.Default.LogFile));
            }
        }

        [Fact]
        public void QuitClosesProvidersTimersAndTrayIconAndBacksUpTheProfile()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                DynamicHandler handler = ThisAddIn.Handler;
                // The provider is read before quit, because quit clears the handler's field to
                // null.
                var provider = (DVBLinkEpgProvider)Field(typeof(DynamicHandler), handler, "myDVBProvider");
                Assert.True(session.Invoke(() => provider.IsBusy()));
                string backup = BackupRestoreConfiguration.GetCurrentProfileFile();
                // The backup is deleted first, so finding it after quit proves that quit wrote it.
                File.Delete(backup);

                Assert.Contains("add-in shut down", session.Run("quit"));
                // Outlook's process ends here: the disposed handler's finalizer must not run in a later session.
                GC.SuppressFinalize(handler);
                Assert.Null(ThisAddIn.Handler);
                Assert.Null(Tray());
                Assert.Null(Field(typeof(DynamicHandler), handler, "myDVBProvider"));
                Assert.Null(Field(typeof(DynamicHandler), handler, "mySyncTimer"));
                Assert.False(provider.IsBusy());
                Assert.Contains("[Info] Exit", session.Log());
                // The backup profile must hold the session's port as an element value.
                Assert.Contains(">" + session.Port + "<", File.ReadAllText(backup));
            }
        }
    }
}
