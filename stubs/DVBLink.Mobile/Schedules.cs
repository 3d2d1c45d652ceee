// Replaces the DVBLink client library's schedule and recording model (Schedules, Schedule,
// ByEpgSchedule, ManualSchedule, ScheduleSetting, Recordings, Recording). All are
// XML-serializable; what only the client attaches (a schedule's recordings) is [XmlIgnore].
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DVBLink.Mobile
{
    /// <summary>
    /// The server's schedule list (reply of GET_SCHEDULES_CMD).
    /// </summary>
    [XmlRoot("Schedules")]
    public class Schedules : List<Schedule>
    {
    }

    /// <summary>
    /// A recording order: by EPG programme (once or as series) or manual (a time slot, once or
    /// repeating). It is also the request of ADD_SCHEDULE_CMD.
    /// </summary>
    public class Schedule
    {
        private const string ourManualProgramPrefix = "manual-";

        /// <summary>An empty schedule; set ByEpg or Manual.</summary>
        public Schedule()
        {
        }
        /// <summary>A manual schedule.</summary>
        public Schedule(ManualSchedule manual)
        {
            Manual = manual;
        }

        /// <summary>Id given by the server.</summary>
        public string ScheduleID { get; set; }
        /// <summary>Free text of the client, kept by the server.</summary>
        public string UserParam { get; set; }
        /// <summary>Add even if the server holds the same schedule.</summary>
        [DefaultValue(false)]
        public bool IsForceAdd { get; set; }
        /// <summary>The EPG part, or null.</summary>
        public ByEpgSchedule ByEpg { get; set; }
        /// <summary>The manual part, or null.</summary>
        public ManualSchedule Manual { get; set; }
        /// <summary>The recordings the client attached to it (not sent over the wire).</summary>
        [XmlIgnore]
        public Recordings Recordings { get; set; }

        /// <summary>Channel of the EPG or manual part.</summary>
        [XmlIgnore]
        public string EpgChannelID
        {
            get
            {
                if (ByEpg != null)
                {
                    return ByEpg.ChannelID;
                }
                return Manual == null ? null : Manual.ChannelID;
            }
        }

        /// <summary>
        /// A manual schedule whose recordings are not known here (none attached): its programme
        /// is being made afresh from the schedule alone, so a missing recording does not mean it
        /// was cancelled.
        /// </summary>
        [XmlIgnore]
        public bool IsManualRegenerate
        {
            get { return IsManual() && Recordings == null; }
        }

        /// <summary>True for a manual schedule.</summary>
        public bool IsManual()
        {
            return Manual != null;
        }
        /// <summary>True for an EPG schedule.</summary>
        public bool IsEpg()
        {
            return ByEpg != null;
        }
        /// <summary>True for a series or a repeating manual schedule.</summary>
        public bool IsRepeat()
        {
            if (IsManual())
            {
                return Manual.IsRepeat();
            }
            return ByEpg != null && ByEpg.IsRepeat;
        }

        /// <summary>
        /// True when the attached recordings hold this schedule's own programme: for a manual
        /// schedule the recording at its start time, for an EPG one the recording of its programme.
        /// </summary>
        public bool HasThisRecording()
        {
            if (Recordings == null)
            {
                return false;
            }
            if (IsManual())
            {
                return Recordings.Exists(r => r.ExtractStartTime() == Manual.StartTime);
            }
            return ByEpg != null && Recordings.Exists(r => r.Program != null && r.Program.ID == ByEpg.ProgramID);
        }

        /// <summary>
        /// True when this repeating schedule already has the setting's recording choices (a series:
        /// recordings to keep, new only, any time; a repeating manual one: recordings to keep). A
        /// schedule that does not repeat never has them.
        /// </summary>
        public bool EqualRecordingParams(ScheduleSetting setting)
        {
            if (setting == null || !IsRepeat())
            {
                return false;
            }
            if (IsManual())
            {
                return Manual.RecordingsToKeep == setting.RecordingsToKeep;
            }
            return ByEpg.RecordingsToKeep == setting.RecordingsToKeep
                && ByEpg.IsNewOnly == setting.IsNewOnly
                && ByEpg.IsRecordAnyTime == setting.IsRecordAnyTime;
        }

        /// <summary>
        /// True when both are of the same kind, both repeat or not, and have the same recording
        /// choices.
        /// </summary>
        public bool EqualRecordingParams(Schedule other)
        {
            if (other == null || other.IsManual() != IsManual() || other.IsRepeat() != IsRepeat())
            {
                return false;
            }
            if (IsManual())
            {
                return Manual.RecordingsToKeep == other.Manual.RecordingsToKeep;
            }
            if (ByEpg == null || other.ByEpg == null)
            {
                return ByEpg == other.ByEpg;
            }
            return ByEpg.RecordingsToKeep == other.ByEpg.RecordingsToKeep
                && ByEpg.IsNewOnly == other.ByEpg.IsNewOnly
                && ByEpg.IsRecordAnyTime == other.ByEpg.IsRecordAnyTime;
        }

        /// <summary>
        /// Makes prog the programme this schedule stands for and hangs the schedule on it: for an
        /// EPG schedule its programme id; for a manual one its time slot and title, with the id
        /// "manual-" + ScheduleID that the server also gives the manual recordings' programmes.
        /// </summary>
        public void Fill(Program prog)
        {
            prog.ProgramSchedule = this;
            prog.IsRecord = true;
            prog.IsRepeatRecord = IsRepeat();
            if (IsManual())
            {
                prog.ID = ourManualProgramPrefix + ScheduleID;
                prog.Title = Manual.Title;
                prog.StartTime = Manual.StartTime;
                prog.Duration = Manual.Duration;
                prog.IsManualRecording = true;
            }
            else if (ByEpg != null)
            {
                prog.ID = ByEpg.ProgramID;
            }
        }

        /// <summary>
        /// Takes the recording out of the attached recordings and answers its programme's id
        /// (null when it is not there).
        /// </summary>
        public string RemoveRecording(string recordingID)
        {
            Recording rec = Recordings == null ? null : Recordings.Find(r => r.RecordingID == recordingID);
            if (rec == null)
            {
                return null;
            }
            Recordings.Remove(rec);
            return rec.Program == null ? null : rec.Program.ID;
        }
    }

    /// <summary>
    /// The EPG part of a schedule.
    /// </summary>
    public class ByEpgSchedule
    {
        /// <summary>For XML.</summary>
        public ByEpgSchedule()
        {
        }
        /// <summary>A schedule of one programme, as series when isRepeat.</summary>
        public ByEpgSchedule(string channelID, string programID, bool isRepeat)
        {
            ChannelID = channelID;
            ProgramID = programID;
            IsRepeat = isRepeat;
        }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
        /// <summary>Programme id.</summary>
        public string ProgramID { get; set; }
        /// <summary>Record the series (the programme's title on this channel).</summary>
        public bool IsRepeat { get; set; }
        /// <summary>Recordings to keep (0 = all).</summary>
        public int RecordingsToKeep { get; set; }
        /// <summary>Series: only episodes that are not reruns.</summary>
        public bool IsNewOnly { get; set; }
        /// <summary>Series: episodes at any time, not only around the programme's time of day.</summary>
        public bool IsRecordAnyTime { get; set; }
    }

    /// <summary>
    /// The manual part of a schedule: a time slot on a channel, once or on days of the week.
    /// </summary>
    public class ManualSchedule
    {
        /// <summary>For XML.</summary>
        public ManualSchedule()
        {
        }
        /// <summary>A slot starting at startTime (Unix seconds UTC).</summary>
        public ManualSchedule(string channelID, long startTime)
        {
            ChannelID = channelID;
            StartTime = startTime;
        }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
        /// <summary>Title of the recording.</summary>
        public string Title { get; set; }
        /// <summary>Start, Unix seconds UTC.</summary>
        public long StartTime { get; set; }
        /// <summary>Duration in seconds.</summary>
        public int Duration { get; set; }
        /// <summary>Days to repeat on: bit 0 Sunday … bit 6 Saturday; 0 = once.</summary>
        public int DayMask { get; set; }
        /// <summary>Recordings to keep (0 = all).</summary>
        public int RecordingsToKeep { get; set; }
        /// <summary>True when it repeats on some days.</summary>
        public bool IsRepeat()
        {
            return DayMask != 0;
        }
    }

    /// <summary>
    /// Recording choices of a series (the ribbon's drop-downs). A new one holds the defaults:
    /// keep all, new episodes only, around the start time.
    /// </summary>
    public class ScheduleSetting
    {
        /// <summary>Recordings to keep (0 = all).</summary>
        public int RecordingsToKeep { get; set; }
        /// <summary>Only episodes that are not reruns.</summary>
        public bool IsNewOnly { get; set; } = true;
        /// <summary>Episodes at any time.</summary>
        public bool IsRecordAnyTime { get; set; }

        /// <summary>Writes the choices into the schedule's EPG or manual part.</summary>
        public void Fill(Schedule schedule)
        {
            if (schedule.ByEpg != null)
            {
                schedule.ByEpg.RecordingsToKeep = RecordingsToKeep;
                schedule.ByEpg.IsNewOnly = IsNewOnly;
                schedule.ByEpg.IsRecordAnyTime = IsRecordAnyTime;
            }
            if (schedule.Manual != null)
            {
                schedule.Manual.RecordingsToKeep = RecordingsToKeep;
            }
        }

        /// <summary>Reads the choices from the schedule's EPG or manual part.</summary>
        public void CopyFrom(Schedule schedule)
        {
            if (schedule.Manual != null)
            {
                RecordingsToKeep = schedule.Manual.RecordingsToKeep;
            }
            else if (schedule.ByEpg != null)
            {
                RecordingsToKeep = schedule.ByEpg.RecordingsToKeep;
                IsNewOnly = schedule.ByEpg.IsNewOnly;
                IsRecordAnyTime = schedule.ByEpg.IsRecordAnyTime;
            }
        }
    }

    /// <summary>
    /// The server's recording list (reply of GET_RECORDINGS_CMD).
    /// </summary>
    [XmlRoot("Recordings")]
    public class Recordings : List<Recording>
    {
    }

    /// <summary>
    /// A future recording that a schedule made.
    /// </summary>
    public class Recording
    {
        /// <summary>Recording id.</summary>
        public string RecordingID { get; set; }
        /// <summary>Id of the schedule that made it.</summary>
        public string ScheduleID { get; set; }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
        /// <summary>The programme it records.</summary>
        public Program Program { get; set; }

        /// <summary>Start of the recorded programme (Unix seconds UTC), 0 without one.</summary>
        public long ExtractStartTime()
        {
            return Program == null ? 0 : Program.StartTime;
        }
    }
}
