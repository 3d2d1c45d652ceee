/*
 * Checks what the ribbon, and under Outlook 2007 the command bars, show for a selection, by
 * parsing the text the "ribbon" command returns: one line per control with label, visibility and
 * enabled state, drop-down items and the selection on the lines after. Also tests folder search by
 * user-defined fields through MAPIFolderWrapper, and how Outlook version strings map to OlVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddinImpl.MAPI;
using AddinImpl.MAPI.Version;
using AddinImpl.Processor;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 14 and 16: the ribbon and the Outlook 2007 command bars, and what they rest on.</summary>
    public class RibbonTests
    {
        const string BbcOne = AddInSession.CalendarPath + "/BBC One";

        /// <summary>The control's line of a "ribbon" answer and the lines after it (items, selected).</summary>
        static string Control(string ribbon, string id, int lines = 1)
        {
            // Trimmed lines matched on " id " with spaces around it: ddRecordAnyTime does not
            // match its item lines like ddRecordAnyTime_True, nor ddApptRecordAnyTime.
            List<string> all = ribbon.Split('\n').Select(l => l.Trim()).ToList();
            int i = all.FindIndex(l => l.Contains(" " + id + " "));
            Assert.True(i >= 0, id + " not in: " + ribbon);
            return string.Join(" | ", all.Skip(i).Take(lines));
        }

        /// <summary>The 1-based index of the first BBC One appointment that matches.</summary>
        static int Index(AddInSession session, Func<Outlook.AppointmentItem, bool> match)
        {
            // The +1 turns the array index into the 1-based one "select" takes.
            return Array.FindIndex(session.Appointments("BBC One"), a => match(a)) + 1;
        }

        static string Around(Outlook.AppointmentItem item)
        {
            // The same text the record-anytime drop-down shows: the programme's local start as a
            // short time.
            return "Around " + item.StartUTC.ToLocalTime().ToShortTimeString();
        }

        [Fact]
        public void RibbonFollowsFolderSelectionAndOpenedAppointment()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                string ribbon = session.Run("ribbon");
                // With no appointment selected, the DVBLink tab is hidden and only the settings
                // tab shows.
                Assert.Contains("visible=False", Control(ribbon, "tabDVBLink"));
                Assert.Contains("visible=True", Control(ribbon, "tabDVBLinkSettings"));

                Outlook.AppointmentItem thing = session.Appointments("BBC One").First(a => a.Subject == "The Thing");
                int future = Index(session, a => a == thing);
                // An appointment that started over a day ago is taken as the recorded item.
                int recorded = Index(session, a => a.StartUTC < DateTime.UtcNow.AddDays(-1));
                session.Run("select \"" + BbcOne + "\" " + future);
                ribbon = session.Run("ribbon");
                Assert.Contains("visible=True", Control(ribbon, "tabDVBLink"));
                Assert.Contains("enabled=True", Control(ribbon, "btnRecord"));
                Assert.Contains("enabled=False", Control(ribbon, "btnScheduleCancel"));
                Assert.Contains("\"Watch TV\"", Control(ribbon, "btnWatch"));
                // By default the "around" item is selected and labelled with the programme's local
                // start.
                Assert.Contains("ddRecordAnyTime_True \"Anytime\", ddRecordAnyTime_False \"" + Around(thing) + "\" | selected: ddRecordAnyTime_False",
                    Control(ribbon, "ddRecordAnyTime", 3));
                session.Run("choose ddOnlyNew \"All episodes\"");
                Assert.Contains("selected: ddOnlyNew_False", Control(session.Run("ribbon"), "ddOnlyNew", 3));

                session.Run("select \"" + BbcOne + "\" " + recorded);
                ribbon = session.Run("ribbon");
                Assert.Contains("enabled=False", Control(ribbon, "btnRecord"));
                Assert.Contains("\"Watch Recording\" visible=True enabled=True", Control(ribbon, "btnWatch"));
                Assert.Contains("enabled=True", Control(ribbon, "btnRecordingDelete"));

                // Opening the appointment switches to the inspector ribbon, which has its own
                // Appt-prefixed controls and keeps its drop-down choices separately.
                session.Run("open \"" + BbcOne + "\" " + future);
                ribbon = session.Run("ribbon");
                Assert.Contains("Microsoft.Outlook.Appointment (inspector)", ribbon);
                Assert.Contains("visible=True", Control(ribbon, "tabApptDVBLink"));
                Assert.Contains("enabled=True", Control(ribbon, "btnApptRecord"));
                Assert.Contains("\"Watch TV\"", Control(ribbon, "btnApptWatch"));
                Assert.Contains("ddApptRecordAnyTime_False \"" + Around(thing) + "\"", Control(ribbon, "ddApptRecordAnyTime", 2));
                session.Run("choose ddApptNrOfRecordings \"Keep 5 recordings\"");
                Assert.Contains("selected: ddApptNrOfRecordings_5", Control(session.Run("ribbon"), "ddApptNrOfRecordings", 3));
                session.Run("close");
            }
        }

        [Fact]
        public void Outlook2007ToolbarsShowTheStatesAndRecordTheSelectedProgramme()
        {
            // Version "12.0" gives Outlook 2007, which shows command bars; they use the same
            // control ids, so Control still works on them.
            using (var session = new AddInSession("12.0"))
            {
                string bars = session.Run("ribbon");
                Assert.Contains("bar \"DVBLink\" visible=False", bars);
                Assert.Contains("bar \"DVBLink Settings\" visible=True", bars);

                session.Sync();
                Outlook.AppointmentItem thing = session.Appointments("BBC One").First(a => a.Subject == "The Thing");
                session.Run("select \"" + BbcOne + "\" " + Index(session, a => a == thing));
                bars = session.Run("ribbon");
                Assert.Contains("bar \"DVBLink\" visible=True", bars);
                Assert.Contains("enabled=True", Control(bars, "btnRecord"));
                Assert.Contains("\"Watch TV\"", Control(bars, "btnWatch"));
                Assert.Contains("\"Resynchronize BBC One High Priority\"", Control(bars, "btnResyncHighChannel"));
                // A command-bar drop-down reports its selection by the item's label, not by an
                // item id.
                Assert.Contains("selected: New episodes only", Control(bars, "ddOnlyNew", 3));

                // The click replies at once, so the schedule is awaited on the server.
                Assert.Equal("clicked btnRecord", session.Run("click btnRecord"));
                string programme = session.Property(thing, "EpgProgramID");
                session.WaitUntil(() => session.Server.Schedules.Any(s => s.ByEpg.ProgramID == programme && !s.ByEpg.IsRepeat), "the schedule on the server");

                // A drop-down's choice reaches the series schedule.
                Outlook.AppointmentItem news = session.Appointments("BBC One").First(a => a.Subject == "Evening News");
                session.Run("select \"" + BbcOne + "\" " + Index(session, a => a == news));
                session.Run("choose ddNrOfRecordings \"Keep 3 recordings\"");
                session.Run("click btnRecordSerie");
                programme = session.Property(news, "EpgProgramID");
                session.WaitUntil(() => session.Server.Schedules.Any(s => s.ByEpg.ProgramID == programme && s.ByEpg.IsRepeat && s.ByEpg.RecordingsToKeep == 3),
                    "the series schedule keeping 3 recordings");
            }
        }

        [Fact]
        public void FolderSearchFindsAppointmentsByUserProperty()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                string programme = session.Property(session.Appointments("BBC One").First(a => a.Subject == "The Thing"), "EpgProgramID");
                // Gives the match count, or -1 when FindItems returns null; folder and result are
                // disposed inside the Invoke.
                Func<UDFList, int> count = list => session.Invoke(() =>
                {
                    using (var folder = new MAPIFolderWrapper(session.Folder(BbcOne)))
                    using (ItemsWrapper items = folder.FindItems(list, Outlook.OlItemType.olAppointmentItem))
                        return items == null ? -1 : items.Items.Count;
                });
                Func<UserDefinedFieldDefinition, string, UDFList> one = (field, text) => new UDFList { new UserDefinedFieldValue(field, text) };

                Assert.Equal(1, count(one(ProcessListingData.ourProgIduserProp, programme)));
                Assert.Equal(0, count(one(ProcessListingData.ourProgIduserProp, "it's none")));
                // Exactly one BBC One appointment carries the exists tag in its media object
                // field: the recorded item.
                Assert.Equal(1, count(one(ProcessListingData.ourMediaItemObjectIduserProp, ProcessListingData.ourExistsTag)));
                var both = one(ProcessListingData.ourProgIduserProp, programme);
                // All fields must match: the right programme with channel id "two.example" finds
                // nothing.
                both.Add(new UserDefinedFieldValue(ProcessListingData.ourChannelIduserProp, "two.example"));
                Assert.Equal(0, count(both));
                // A field the folder does not define finds nothing rather than failing.
                Assert.Equal(-1, count(one(new UserDefinedFieldDefinition("NoSuchField", Outlook.OlUserPropertyType.olText), "x")));
                // An empty field list also makes FindItems return null.
                Assert.Equal(-1, count(new UDFList()));
            }
        }

        [Fact]
        public void OutlookVersionDecidesBetweenRibbonAndCommandBars()
        {
            // ToolbarDictionary builds command bars below ol2010.
            Assert.Equal(new[] { OlVersion.ol2000, OlVersion.ol2003, OlVersion.ol2007, OlVersion.ol2010, OlVersion.ol2016, OlVersion.ol2016, OlVersion.olUnknown },
                new[] { "9.0", "11.0", "12.0.0.6680", "14.0", "16.0", "19.0", "12" }.Select(v => new OutlookVersion(v).Version).ToArray());
        }
    }
}
