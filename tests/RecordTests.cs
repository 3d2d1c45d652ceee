/*
 * End-to-end tests that drive the add-in through an AddInSession: a first sync fills the BBC One
 * calendar folder, an appointment is picked by index, and ribbon controls are clicked or set by
 * text commands. Results are checked both on the session's server (schedules, recordings, recorded
 * items) and on the appointment's categories and user properties. Commands that add a schedule
 * start a resync, so the tests wait for Settings.LastSync to move before looking. Cancel and
 * delete commands are instead awaited on their visible effect on the appointment.
 */
using System;
using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 5, 6, 8, 9 and 10: record, series, cancel schedule/recording, delete recording.</summary>
    public class RecordTests
    {
        /// <summary>A session whose first sync is written (LastSync set).</summary>
        static AddInSession Start()
        {
            // Taken before Sync, so any LastSync this sync writes is later than it.
            DateTime before = DateTime.UtcNow;
            var s = new AddInSession();
            s.Sync();
            // Returns only once the sync has stored a newer LastSync, so the appointments are in
            // place before a test selects one.
            s.WaitUntil(() => Settings.Default.LastSync > before, "the first sync");
            return s;
        }

        /// <summary>Selects the first BBC One appointment that matches.</summary>
        static Outlook.AppointmentItem Select(AddInSession s, Func<Outlook.AppointmentItem, bool> which)
        {
            var items = s.Appointments("BBC One");
            // The predicate reads Outlook items, so it runs through Invoke like every other item
            // read here; "select" counts from 1, hence index + 1.
            int index = s.Invoke(() => Array.FindIndex(items, a => which(a)));
            s.Run("select \"" + AddInSession.CalendarPath + "/BBC One\" " + (index + 1));
            return items[index];
        }

        /// <summary>Runs a command that adds a schedule; waits for the channel resync it starts.</summary>
        static void RunAndResync(AddInSession s, string command)
        {
            DateTime before = DateTime.UtcNow;
            // A reply containing "error" fails at once, instead of surfacing later as a timeout on
            // the wait.
            Assert.DoesNotContain("error", s.Run(command));
            s.WaitUntil(() => Settings.Default.LastSync > before, "the resync after " + command);
        }

        static string Categories(AddInSession s, Outlook.AppointmentItem a) => s.Invoke(() => a.Categories);

        [Fact]
        public void RecordSchedulesTheProgrammeAndMarksItsAppointment()
        {
            using (var s = Start())
            {
                var thing = Select(s, a => a.Subject == "The Thing");
                // The Thing has no schedule yet, so after Record the server must hold exactly one
                // schedule, a one-off for its EPG programme id.
                RunAndResync(s, "click btnRecord");
                var schedule = s.Server.Schedules.Single();
                Assert.Equal(s.Property(thing, "EpgProgramID"), schedule.ByEpg.ProgramID);
                Assert.False(schedule.ByEpg.IsRepeat);
                Assert.StartsWith("Record; ", Categories(s, thing));
                Assert.Equal(schedule.ScheduleID, s.Property(thing, "ScheduleID"));
                // The serialized schedule stored on the appointment carries the server's
                // ScheduleID.
                Assert.Contains("<ScheduleID>" + schedule.ScheduleID + "<", s.Property(thing, "EpgSchedule"));
                // Once the programme is scheduled the button is disabled, and a click only reports
                // that.
                Assert.Contains("'btnRecord' is disabled", s.Run("click btnRecord"));
            }
        }

        [Fact]
        public void RecordSeriesSendsTheChoicesAndUpdatesTheSeries()
        {
            using (var s = Start())
            {
                var pilot = Select(s, a => a.Body.StartsWith("A body is found"));
                // Before any schedule exists the series button offers "Record serie".
                Assert.Contains("btnRecordSerie \"Record serie\" visible=True enabled=True", s.Run("ribbon"));
                // These three choices must arrive on the server as RecordingsToKeep 2, IsNewOnly
                // false and IsRecordAnyTime true.
                s.Run("choose ddNrOfRecordings \"Keep 2 recordings\"");
                s.Run("choose ddOnlyNew \"All episodes\"");
                s.Run("choose ddRecordAnyTime Anytime");
                RunAndResync(s, "click btnRecordSerie");
                var epg = s.Server.Schedules.Single().ByEpg;
                Assert.True(epg.IsRepeat && epg.RecordingsToKeep == 2 && !epg.IsNewOnly && epg.IsRecordAnyTime);
                Assert.StartsWith("Record; RecordSeries; ", Categories(s, pilot));

                // Re-selecting the pilot after the resync and changing the keep count turns the
                // button into "Update serie"; Single then shows the existing schedule was changed
                // rather than a second one added.
                Select(s, a => a == pilot);
                s.Run("choose ddNrOfRecordings \"Keep 5 recordings\"");
                Assert.Contains("btnRecordSerie \"Update serie\" visible=True enabled=True", s.Run("ribbon"));
                RunAndResync(s, "click btnRecordSerie");
                Assert.Equal(5, s.Server.Schedules.Single().ByEpg.RecordingsToKeep);
            }
        }

        [Fact]
        public void CancelScheduleClearsTheAppointmentOrDeletesAManualOne()
        {
            using (var s = Start())
            {
                var thing = Select(s, a => a.Subject == "The Thing");
                RunAndResync(s, "click btnRecord");
                // Cancelling gets no RunAndResync, so the test waits for ScheduleID to empty and
                // then expects only the programme's genres to remain.
                s.Run("click btnScheduleCancel");
                s.WaitUntil(() => s.Property(thing, "ScheduleID") == "", "the schedule cleared");
                Assert.Empty(s.Server.Schedules);
                Assert.Equal("Horror; Movie; Scifi", Categories(s, thing));

                // A manual recording made through the dialog, titled Taped and 30 minutes long;
                // cancelling its schedule deletes the appointment instead of clearing it.
                s.Run("click btnRecordManual");
                s.Run("set titleTextBox Taped");
                s.Run("set durationNumeric 30");
                RunAndResync(s, "press okButton");
                var taped = Select(s, a => a.Subject == "Taped");
                s.Run("click btnScheduleCancel");
                s.WaitUntil(() => !s.Appointments("BBC One").Contains(taped), "the manual appointment deleted");
                Assert.Empty(s.Server.Schedules);
            }
        }

        [Fact]
        public void CancelRecordingRemovesTheEpisodeOrTheOneOffsSchedule()
        {
            using (var s = Start())
            {
                // One one-off (The Thing) and one series (from the pilot), so both kinds of
                // recording cancel can be checked.
                var thing = Select(s, a => a.Subject == "The Thing");
                RunAndResync(s, "click btnRecord");
                Select(s, a => a.Body.StartsWith("A body is found"));
                RunAndResync(s, "click btnRecordSerie");
                var next = Select(s, a => a.Body.StartsWith("A painter goes missing"));
                string programId = s.Property(next, "EpgProgramID");
                // The next episode must already be among the series' recordings, or the cancel
                // below would prove nothing.
                Assert.Contains(s.Server.Recordings, r => r.Program.ID == programId);

                // Cancelling one episode removes only its recording; the appointment keeps the
                // series' ScheduleID.
                s.Run("click btnRecordingCancel");
                s.WaitUntil(() => !Categories(s, next).Contains("Record"), "the episode's categories cleared");
                Assert.DoesNotContain(s.Server.Recordings, r => r.Program.ID == programId);
                Assert.Equal(s.Server.Schedules.Single(x => x.ByEpg.IsRepeat).ScheduleID, s.Property(next, "ScheduleID"));

                Select(s, a => a == thing);
                // For a one-off, cancelling the recording removes its whole schedule, leaving only
                // the series on the server.
                s.Run("click btnRecordingCancel");
                s.WaitUntil(() => s.Property(thing, "ScheduleID") == "", "the one-off's schedule cleared");
                Assert.True(s.Server.Schedules.Single().ByEpg.IsRepeat);
            }
        }

        [Fact]
        public void DeleteRecordingRemovesTheRecordedItemAndItsAppointment()
        {
            using (var s = Start())
            {
                // The "[R]" subject marks the recorded item's appointment; its ObjectID links it
                // to the server's recorded item.
                var recorded = Select(s, a => a.Subject.StartsWith("[R]"));
                string objectId = s.Property(recorded, "ObjectID");
                s.Run("click btnRecordingDelete");
                s.WaitUntil(() => !s.Appointments("BBC One").Contains(recorded), "the recorded appointment deleted");
                Assert.DoesNotContain(s.Server.RecordedItems, m => m.object_id == objectId);
            }
        }
    }
}
