/*
 * Checks that the resync commands write the guide again: after a first sync, one appointment is
 * deleted by hand and each resync must bring the folder's count back. Also covers the reload timer
 * driven by ReloadEpgMinutes and a start with LoadEpgOnStart off, which only restores the channel
 * backup.
 */
using System;
using System.Linq;
using Xunit;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 2, 3 and 4: the periodic resync and the resync commands.</summary>
    public class ResyncTests
    {
        static void DeleteFirst(AddInSession session, string channel)
        {
            // Deleting goes through Invoke, like every other Outlook item access in these tests.
            var item = session.Appointments(channel).First();
            session.Invoke(() => item.Delete());
        }

        [Fact]
        public void ResyncAndResyncHighPriorityWriteTheGuideAgain()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                int count = session.Appointments("Channel Two").Length;

                DeleteFirst(session, "Channel Two");
                session.Run("click btnResync");
                // The count coming back shows the deleted appointment was written again.
                session.WaitUntil(() => session.Appointments("Channel Two").Length == count, "the resync");

                // Deleted once more, so the high-priority resync has something of its own to
                // restore.
                DeleteFirst(session, "Channel Two");
                session.Run("click btnResyncHigh");
                session.WaitUntil(() => session.Appointments("Channel Two").Length == count, "the high priority resync");
            }
        }

        [Fact]
        public void ResyncOneChannelNamesItAndWritesItAgain()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                int count = session.Appointments("Kids Three").Length;
                session.Run("select \"" + AddInSession.CalendarPath + "/Kids Three\"");
                // The per-channel button's label names the channel whose folder is selected.
                Assert.Contains("Resynchronize Kids Three High Priority", session.Run("ribbon"));

                DeleteFirst(session, "Kids Three");
                session.Run("click btnResyncHighChannel");
                session.WaitUntil(() => session.Appointments("Kids Three").Length == count, "the channel's resync");
            }
        }

        [Fact]
        public void SyncTimerResyncsOnceReloadMinutesHavePassed()
        {
            // A one-minute reload interval lets the timer fire within the waits below.
            using (var session = new AddInSession(configure: s => s.ReloadEpgMinutes = 1))
            {
                session.Sync();
                DateTime synced = DateTime.UtcNow;
                // The 30-second margin accepts a LastSync written just before synced was taken;
                // the wait is up to 90 seconds.
                session.WaitUntil(() => Settings.Default.LastSync > synced.AddSeconds(-30), "the first LastSync", 90);
                // Nothing else is run after this, so a newer LastSync within 200 seconds can only
                // come from the timer.
                DateTime first = session.Invoke(() => Settings.Default.LastSync);
                session.WaitUntil(() => Settings.Default.LastSync > first, "the timer's resync", 200);
            }
        }

        [Fact]
        public void FirstStartWithoutLoadEpgOnStartOnlyRestoresTheChannelBackup()
        {
            using (var session = new AddInSession())
            {
                // A full first sync leaves the channel backup that the next session restores.
                session.Sync();
            }
            using (var session = new AddInSession(configure: s => s.LoadEpgOnStart = false))
            {
                session.Run("select \"" + AddInSession.CalendarPath + "\"");
                session.WaitUntil(() => session.Log().Contains("3 channels restored"), "the restore");
                // Two more seconds with no subfolder under the calendar show that no guide was
                // written after the restore.
                session.Run("wait 2");
                Assert.Empty(session.Folder(AddInSession.CalendarPath).Folders.Cast<object>());
            }
        }
    }
}
