/*
 * Holds the EPG data of each selected program and works out which schedule and recording actions
 * the UI may offer. Each EpgListingKey carries channel and program IDs, a time range, an optional
 * deserialized Schedule with its Recordings and the matching RecordingID, and optional media.
 * EpgListingKeys is a list of such keys, and most of its checks return true as soon as any key
 * qualifies. Those checks compare end times with the current UTC time. The Get methods read
 * settings from the schedule only when exactly one key is selected.
 */
using System;
using System.Collections.Generic;
using DVBLink.Mobile;
using AddinImpl.Processor;

namespace AddinImpl.Listing
{
    /// <summary>
    /// One Epg Listing info
    /// </summary>
    /// 
    public class EpgListingKey
    {
        public string EpgChannelID{ get; set; }
        public string EpgProgramID {get; set;}
        public string MediaObjectID{get; set;}
        public string RecordingID{ get; set; }
        public Schedule ItemSchedule{ get; set; }
        public DateTime StartUTC{ get; set; }
        public DateTime EndUTC{ get; set; }
        public MediaItem MediaItem{ get; set; }

        /// <summary>
        /// sched and recordings are serialized text; either may be null, and recordings are read
        /// only when a schedule is present.
        /// </summary>
        public EpgListingKey(string chanId, string progID, string sched = null, string recordings = null)
        {
            Init(chanId, progID, sched, recordings);
        }
        private void Init(string chanId, string progID, string sched, string recordings)
        {
            EpgChannelID = chanId;
            EpgProgramID = progID;
            if (string.IsNullOrEmpty(sched))
            {
                ItemSchedule = null;
            }
            else
            {
                try
                {
                    // Parse failures are logged; a bad schedule leaves ItemSchedule null or set
                    // without recordings and RecordingID empty.
                    ItemSchedule = DataProvider.Deserialize<Schedule>(sched);
                    // Recordings are attached only to a schedule that parsed to an object.
                    if (ItemSchedule != null && recordings != null)
                    {
                        ItemSchedule.Recordings = DataProvider.Deserialize<DVBLink.Mobile.Recordings>(recordings);
                        if (ItemSchedule.Recordings != null)
                        {
                            if (ItemSchedule.IsManual())
                            {
                                // A manual schedule is matched to its recording by start time, and
                                // the first recording with an equal start time wins.
                                Recording foundRec = ItemSchedule.Recordings.Find((rc) => { return rc.ExtractStartTime() == ItemSchedule.Manual.StartTime; });
                                if (foundRec != null) RecordingID = foundRec.RecordingID;
                            }
                            else if (ItemSchedule.IsEpg())
                            {
                                // An EPG schedule is matched by this key's program ID; recordings
                                // without a program are skipped.
                                Recording foundRec = ItemSchedule.Recordings.Find((rc) => { return (rc.Program != null && rc.Program.ID == EpgProgramID); });
                                if(foundRec != null) RecordingID = foundRec.RecordingID;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, "(schedule of " + EpgProgramID + ")");
                }
            }
        }
        public void SetMedia(string value)
        {
            _SetMedia(value);
        }
        private void _SetMedia(string value)
        {
            try
            {
                // If Deserialize throws, the assignment is skipped and the previous MediaItem
                // stays.
                MediaItem = DataProvider.Deserialize<RecordedTv>(value);
            }
            catch
            {
            }
        }

        public bool HasChannelID
        {
            get { return !string.IsNullOrEmpty(EpgChannelID); }
        }
        public bool HasProgramID
        {
            get { return !string.IsNullOrEmpty(EpgProgramID); }
        }
        public bool CanWatchMedia
        {
            // Watching needs both a parsed media item and a non-empty stream URL.
            get { return MediaItem != null && !string.IsNullOrEmpty(MediaItem.StreamUrl); }
        }
        public bool HasMediaObjectID
        {
            // The ourNoRecordingTag value counts as having no media object.
            get { return !string.IsNullOrEmpty(MediaObjectID) && MediaObjectID != ProcessListingData.ourNoRecordingTag; }
        }
        public bool HasRecordingID
        {
            get { return !string.IsNullOrEmpty(RecordingID); }
        }
    }

    /// <summary>
    /// All Epg listing info from a Conversation
    /// </summary>
    /// 
    public class EpgListingKeys : List<EpgListingKey>
    {
        public DateTime MaxUTCEnd()
        {
            // Returns DateTime.MinValue for an empty list.
            DateTime res = DateTime.MinValue;
            foreach (EpgListingKey key in this)
            {
                if (key.EndUTC > res)
                {
                    res = key.EndUTC;
                }
            }
            return res;
        }

        public bool CanDeleteRecording()
        {
            foreach (EpgListingKey key in this)
            {
                if (key.HasMediaObjectID) return true;
            }
            return false;
        }

        public bool CanCancelSchedule()
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach (EpgListingKey key in this)
            {
                // Only schedules whose program has not yet ended can be cancelled.
                if (key.ItemSchedule != null && key.EndUTC > utcNow) return true;
            }
            return false;
        }
        public bool CanCancelRecording()
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach (EpgListingKey key in this)
            {
                if (key.HasRecordingID && key.EndUTC > utcNow) return true;
            }
            return false;
        }
        public bool CanRecord()
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach (EpgListingKey key in this)
            {
                // Recording is offered for a future program that has an ID and no schedule yet.
                if (key.ItemSchedule == null && key.EndUTC > utcNow && key.HasProgramID) return true;
            }
            return false;
        }
        public string GetWatchLabel()
        {
            foreach (EpgListingKey key in this)
            {
                // One watchable recording in the selection changes the label for all of it.
                if (key.CanWatchMedia) return "Watch Recording";
            }
            return "Watch TV"; 
        }
        public string GetRecordSeriesLabel()
        {
            DateTime utcNow = DateTime.UtcNow;
            bool withRecord = false;
            bool withUpdate = false;
            bool withMake = false;
            foreach (EpgListingKey key in this)
            {
                // Ended programs and keys without a program ID do not affect the label.
                if (key.EndUTC > utcNow && key.HasProgramID)
                {
                    // An unscheduled program sets the Record part, a schedule that does not repeat
                    // sets Make, and a repeating one sets Update.
                    if (key.ItemSchedule == null)
                    {
                        if(!withRecord) withRecord =  true;
                    }
                    else if (!key.ItemSchedule.IsRepeat())
                    {
                        if(!withMake) withMake = true;
                    }
                    else
                    {
                        if(!withUpdate) withUpdate = true;
                    }
                    // Once all three parts are set, no later key can change the result, so the
                    // loop stops early.
                    if (withRecord && withUpdate && withMake) return "Record/Update/Make series";
                }
            }
            if (withRecord || withUpdate || withMake)
            {
                // Example: one unscheduled and one non-repeating scheduled future program give
                // BuildLabel("", "Record") = "Record", which stays "Record" for the empty Update
                // part and becomes "Record/Make", so the method returns "Record/Make serie".
                return BuildLabel(BuildLabel(BuildLabel(string.Empty, withRecord ? "Record" : string.Empty), withUpdate ? "Update" : string.Empty), withMake ? "Make" : string.Empty) + " serie";
            }
            // Reached when no key is a future program with an ID.
            return "Record serie";
        }
        /// <summary>
        /// Adds sep only when both parts are non-empty: ("Record", "Make") gives "Record/Make",
        /// ("", "Make") gives "Make", and ("Record", "") gives "Record".
        /// </summary>
        public static string BuildLabel(string org, string add, string sep = "/")
        {
            if (string.IsNullOrEmpty(add)) return org;
            if (!string.IsNullOrEmpty(org)) return org + sep + add;
            return add;
        }
        public bool CanRecordSeries(ScheduleSetting curSetting = null)
        {
            DateTime utcNow = DateTime.UtcNow;
            foreach (EpgListingKey key in this)
            {
                if (key.EndUTC > utcNow && key.HasProgramID)
                {
                    if (key.ItemSchedule == null)
                    {
                        return true;
                    }
                    else if (key.ItemSchedule.IsEpg())
                    {
                        // Without a current setting any EPG schedule qualifies; with one, only
                        // schedules whose recording parameters differ from it qualify.
                        if (curSetting == null || !key.ItemSchedule.EqualRecordingParams(curSetting))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public bool CanChangeNrOfRecordings(ScheduleSetting curSetting)
        {
            foreach (EpgListingKey key in this)
            {
                // Only repeating manual schedules offer a change to the number of recordings kept.
                if (key.ItemSchedule != null && key.ItemSchedule.IsManual() && key.ItemSchedule.Manual.IsRepeat())
                {
                    if (curSetting == null || !key.ItemSchedule.EqualRecordingParams(curSetting))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public Schedule GetSingleSelSchedule()
        {
            // Zero or several keys give null, so the Get methods below fall back to their
            // defaults.
            if (Count == 1)
            {
                return this[0].ItemSchedule;
            }
            return null;
        }
        public int GetNrOfRecordings()
        {
            Schedule theSchedule = GetSingleSelSchedule();
            if (theSchedule != null)
            {
                if (theSchedule.IsEpg()) return theSchedule.ByEpg.RecordingsToKeep;
                if (theSchedule.IsManual()) return theSchedule.Manual.RecordingsToKeep;
            }
            // 0 also covers a single key that has no schedule.
            return 0;
        }
        public bool GetNewOnly()
        {
            Schedule theSchedule = GetSingleSelSchedule();
            if (theSchedule != null && theSchedule.IsEpg()) return theSchedule.ByEpg.IsNewOnly;
            return true;
        }
        public bool GetRecordAnyTime()
        {
            Schedule theSchedule = GetSingleSelSchedule();
            if (theSchedule != null && theSchedule.IsEpg()) return theSchedule.ByEpg.IsRecordAnyTime;
            return false;
        }
        public string GetRecordAnyTimeLabel(int index)
        {
            // Any index other than 0 gives the around-start-time text; zero or several keys get
            // the generic wording, and only a single key shows its local start time.
            if (index == 0) return "Anytime";
            if (Count != 1) return "Around start time only";
            return "Around " + this[0].StartUTC.ToLocalTime().ToShortTimeString();
        }
        public bool HasSchedule()
        {
            foreach (EpgListingKey key in this)
            {
                if (key.ItemSchedule != null) return true;
            }
            return false;
        }
        public bool HasProgramID()
        {
            foreach (EpgListingKey key in this)
            {
                if (key.HasProgramID) return true;
            }
            return false;
        }
    }
}
