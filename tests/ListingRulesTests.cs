/*
 * Checks, without Outlook or a server, the rules an EpgListingKeys selection applies: which
 * record, series, cancel and delete actions it allows, what the ribbon labels read, and how
 * EPGProgramTypeList turns programmes, schedules and recorded items into Outlook category strings.
 * The helpers build keys the way an appointment carries them, with schedule and recordings
 * serialized by DataProvider, so each assertion goes through the same deserialization the add-in
 * uses. All times are relative to UtcNow, so an "ended" key is simply one whose end already lies
 * in the past.
 */
using System;
using AddinImpl.Listing;
using AddinImpl.MAPI;
using AddinImpl.Processor;
using DVBLink.Mobile;
using Xunit;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Rules of jobs 5, 6, 8-11: what a selection can do, its labels, the categories.</summary>
    public class ListingRulesTests
    {
        /// <summary>
        /// An EPG schedule with ID "7" for programme p1 on channel c1; repeat decides between a
        /// one-off and a series.
        /// </summary>
        static Schedule Epg(bool repeat) => new Schedule { ScheduleID = "7", ByEpg = new ByEpgSchedule("c1", "p1", repeat) };

        /// <summary>
        /// One recording whose programme id and start time are the two things the cancel-recording
        /// rule can match on.
        /// </summary>
        static Recordings Recording(long start, string programId = "p1") =>
            new Recordings { new Recording { RecordingID = "r1", Program = new Program { ID = programId, StartTime = start } } };

        /// <summary>A key as an appointment gives it, ending in endMinutes.</summary>
        static EpgListingKey Key(Schedule schedule = null, Recordings recordings = null, string programId = "p1", int endMinutes = 60)
        {
            // A null recordings argument stays null instead of being serialized, while the
            // schedule is handed to Serialize even when it is null.
            var key = new EpgListingKey("c1", programId, DataProvider.Serialize(schedule), recordings == null ? null : DataProvider.Serialize(recordings));
            // With the default 60 the key ends an hour from now; with -1 it ended a minute ago and
            // started 31 minutes ago.
            key.EndUTC = DateTime.UtcNow.AddMinutes(endMinutes);
            // Start is derived from EndUTC, so it has to be set after it.
            key.StartUTC = key.EndUTC.AddMinutes(-30);
            return key;
        }

        static EpgListingKeys Keys(params EpgListingKey[] keys)
        {
            var list = new EpgListingKeys();
            list.AddRange(keys);
            return list;
        }

        [Fact]
        public void WhatASelectionCanDoFollowsScheduleRecordingMediaAndEnd()
        {
            // An empty programme id marks a key that is no programme; in the asserts below it
            // leaves the outcome to the other keys.
            var folder = Key(programId: "");
            var free = Key();
            var once = Key(Epg(false), Recording(0));
            var series = Key(Epg(true));
            // The recording belongs to programme "other" but starts at 1000, the manual schedule's
            // own start, so it still counts as this schedule's recording.
            var manual = Key(new Schedule { ScheduleID = "8", Manual = new ManualSchedule("c1", 1000) { DayMask = 1 } }, Recording(1000, "other"));
            var ended = Key(Epg(false), Recording(0), endMinutes: -1);

            Assert.True(Keys(folder, free).CanRecord());
            // One key that is already scheduled or has ended is enough to turn CanRecord off for
            // the whole selection.
            Assert.False(Keys(folder, once, Key(endMinutes: -1)).CanRecord());

            // With this setting a lone series key cannot be made a series again, whereas asking
            // for RecordingsToKeep 3 turns the click into an update and is allowed.
            var same = new ScheduleSetting { IsNewOnly = false };
            Assert.True(Keys(free).CanRecordSeries(same));
            Assert.True(Keys(once).CanRecordSeries(same));
            Assert.False(Keys(series).CanRecordSeries(same));
            Assert.True(Keys(series).CanRecordSeries(new ScheduleSetting { RecordingsToKeep = 3 }));
            // Without a setting argument, a manual schedule or an ended key in the selection
            // refuses the series action.
            Assert.False(Keys(folder, manual, Key(endMinutes: -1)).CanRecordSeries());

            Assert.True(Keys(folder, series).CanCancelSchedule());
            // A free key has no schedule to cancel and an ended key cannot be cancelled, so either
            // one blocks the action.
            Assert.False(Keys(folder, free, ended).CanCancelSchedule());

            // The recording is found by programme id (EPG) or start time (manual).
            Assert.True(Keys(once).CanCancelRecording());
            Assert.True(Keys(manual).CanCancelRecording());
            // Each key fails in its own way: the series has no recording, the ended key is past,
            // and the last key's recording is for programme "other".
            Assert.False(Keys(series, ended, Key(Epg(false), Recording(0, "other"))).CanCancelRecording());

            var media = Key(programId: "");
            media.MediaObjectID = "recorded_tv/1";
            var noMedia = Key();
            // The no-recording tag counts as having no media, so only a real media object id such
            // as recorded_tv/1 allows deletion.
            noMedia.MediaObjectID = ProcessListingData.ourNoRecordingTag;
            Assert.True(Keys(media).CanDeleteRecording());
            Assert.False(Keys(free, noMedia).CanDeleteRecording());
        }

        [Fact]
        public void LabelsNameWhatTheSelectionGives()
        {
            var free = Key();
            var once = Key(Epg(false));
            var series = Key(Epg(true));
            // Mixed free and one-off keys give the combined label, series keys alone give "Update
            // serie", all three kinds give the plural form, and an ended key falls back to "Record
            // serie".
            Assert.Equal("Record/Make serie", Keys(Key(programId: ""), free, once).GetRecordSeriesLabel());
            Assert.Equal("Update serie", Keys(series).GetRecordSeriesLabel());
            Assert.Equal("Record/Update/Make series", Keys(series, once, free).GetRecordSeriesLabel());
            Assert.Equal("Record serie", Keys(Key(endMinutes: -1)).GetRecordSeriesLabel());

            var recorded = Key(programId: "");
            recorded.SetMedia(DataProvider.Serialize(new RecordedTv { StreamUrl = "http://h/r.ts" }));
            // A single recorded item in the selection switches the Watch label from live TV to the
            // recording.
            Assert.Equal("Watch Recording", Keys(free, recorded).GetWatchLabel());
            Assert.Equal("Watch TV", Keys(free).GetWatchLabel());

            // Index 0 is "Anytime"; index 1 names the first key's local start time, but once a
            // scheduled key is selected it becomes the generic start-time text.
            Assert.Equal("Anytime", Keys(free).GetRecordAnyTimeLabel(0));
            Assert.Equal("Around " + free.StartUTC.ToLocalTime().ToShortTimeString(), Keys(free).GetRecordAnyTimeLabel(1));
            Assert.Equal("Around start time only", Keys(free, once).GetRecordAnyTimeLabel(1));
        }

        [Fact]
        public void CategoriesTellTheProgrammeScheduleAndRecordedState()
        {
            var types = new EPGProgramTypeList();
            // Recording flags come first, then the programme types, all joined by "; ".
            Assert.Equal("Record; RecordSeries; Drama; HDTV; Series",
                types.CreateCategories(new Program { IsRecord = true, IsRepeatRecord = true, IsDrama = true, IsHdtv = true, IsSeries = true }));
            var manual = new Schedule { Manual = new ManualSchedule("c1", 1000) };
            Assert.Equal("ManualRecording", types.CreateCategories(new Program { IsManualRecording = true, ProgramSchedule = manual }));
            // Once the manual schedule holds a recording starting at 2000 rather than at its own
            // 1000, RecordingCanceled is put in front.
            manual.Recordings = Recording(2000);
            Assert.Equal("RecordingCanceled; ManualRecording", types.CreateCategories(new Program { IsManualRecording = true, ProgramSchedule = manual }));

            // Existing recording categories are replaced by the schedule's own: a series gives
            // Record and RecordSeries, a manual schedule gives Record and ManualRecording, and the
            // genres are kept.
            Assert.Equal("Record; RecordSeries; News", types.AddRecordingCategories("Record; News", Epg(true)));
            Assert.Equal("Record; ManualRecording; News", types.AddRecordingCategories("RecordSeries; News", manual));
            Assert.Equal("News", types.RemoveRecordingCategories("Record; RecordSeries; News; ManualRecording"));

            // Each RECORD_STATE maps to one category name, placed before the genre taken from the
            // video info.
            var states = new[] { RECORD_STATE.COMPLETED, RECORD_STATE.IN_PROGRESS, RECORD_STATE.ERROR, RECORD_STATE.CANCELLED };
            var names = new[] { "RecordedProgram", "RecordingInProgress", "RecordingError", "RecordingCanceled" };
            for (int i = 0; i < states.Length; i++)
                Assert.Equal(names[i] + "; Documentary",
                    types.CreateCategories(new RecordedTv { state = states[i], VideoInfo = new VideoInfo { IsDocumentary = true } }));
        }
    }
}
