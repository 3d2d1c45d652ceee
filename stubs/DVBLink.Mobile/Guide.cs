// Replaces the DVBLink client library's programme guide model: channels, their programmes and the
// programme information (Channels, Channel, ChannelsIdWithPrograms, ChannelIdWithPrograms,
// Programs, Program, VideoInfo). All are XML-serializable; what only the client hangs on them
// (a channel's programmes, schedules and recorded items, a programme's schedule) is [XmlIgnore].
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DVBLink.Mobile
{
    /// <summary>
    /// The server's channel list (reply of GET_CHANNELS_CMD).
    /// </summary>
    [XmlRoot("Channels")]
    public class Channels : List<Channel>
    {
    }

    /// <summary>
    /// One channel. The client hangs on it the programmes of an EPG reply, the schedules and
    /// recordings of later replies, and its recorded items.
    /// </summary>
    public class Channel
    {
        private readonly Schedules mySchedules = new Schedules();

        /// <summary>EPG id of the channel.</summary>
        public string EpgChannelID { get; set; }
        /// <summary>Display name.</summary>
        public string Name { get; set; }
        /// <summary>Channel number.</summary>
        public int Number { get; set; }
        /// <summary>Channel subnumber.</summary>
        public int Subnumber { get; set; }

        /// <summary>The channel's programmes (from an EPG reply).</summary>
        [XmlIgnore]
        public Programs Programs { get; set; }
        /// <summary>Manual schedules of the channel, put here by <see cref="AddSchedule"/>.</summary>
        [XmlIgnore]
        public Schedules ManualSchedules { get; set; }
        /// <summary>Recorded items of the channel.</summary>
        [XmlIgnore]
        public MediaItems MediaItems { get; set; }

        /// <summary>
        /// Takes a schedule of this channel (replacing one with the same ScheduleID): a manual one
        /// joins ManualSchedules, an EPG one is hung on its programme, which is then marked as
        /// recorded.
        /// </summary>
        public void AddSchedule(Schedule schedule)
        {
            _Replace(mySchedules, schedule);
            if (schedule.IsManual())
            {
                if (ManualSchedules == null)
                {
                    ManualSchedules = new Schedules();
                }
                _Replace(ManualSchedules, schedule);
            }
            else if (schedule.IsEpg())
            {
                _Hang(_FindProgram(schedule.ByEpg.ProgramID), schedule);
            }
        }

        /// <summary>
        /// The schedule of this channel that made the recording, or null.
        /// </summary>
        public Schedule FindSchedule(Recording recording)
        {
            return mySchedules.Find(s => s.ScheduleID == recording.ScheduleID);
        }

        /// <summary>
        /// Hangs the schedule on the recording's programme, which is then marked as recorded.
        /// </summary>
        public void AttachSchedule(Recording recording, Schedule schedule)
        {
            if (recording.Program != null)
            {
                _Hang(_FindProgram(recording.Program.ID), schedule);
            }
        }

        /// <summary>
        /// Forgets the schedule: out of ManualSchedules and off every programme it hangs on.
        /// </summary>
        public void RemoveSchedule(string scheduleID)
        {
            mySchedules.RemoveAll(s => s.ScheduleID == scheduleID);
            if (ManualSchedules != null)
            {
                ManualSchedules.RemoveAll(s => s.ScheduleID == scheduleID);
            }
            if (Programs != null)
            {
                foreach (Program prog in Programs)
                {
                    if (prog.ProgramSchedule != null && prog.ProgramSchedule.ScheduleID == scheduleID)
                    {
                        _Unhang(prog);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the recording out of its schedule (this channel's copy) and its programme off the
        /// record.
        /// </summary>
        public void RemoveRecording(RecordingRemover remover)
        {
            string programID = null;
            Schedule schedule = remover.Schedule == null ? null : mySchedules.Find(s => s.ScheduleID == remover.Schedule.ScheduleID);
            if (schedule != null)
            {
                programID = schedule.RemoveRecording(remover.RecordingID);
            }
            Program prog = _FindProgram(programID);
            if (prog != null && prog.ProgramSchedule != null && prog.ProgramSchedule.ScheduleID == remover.Schedule.ScheduleID)
            {
                _Unhang(prog);
            }
        }

        /// <summary>
        /// Takes the recorded item out of MediaItems.
        /// </summary>
        public void RemoveMediaObject(MediaObjectRemover remover)
        {
            if (MediaItems != null)
            {
                MediaItems.RemoveAll(m => m.object_id == remover.object_id);
            }
        }

        private Program _FindProgram(string programID)
        {
            if (Programs == null || string.IsNullOrEmpty(programID))
            {
                return null;
            }
            return Programs.Find(p => p.ID == programID);
        }

        private static void _Hang(Program prog, Schedule schedule)
        {
            if (prog != null)
            {
                prog.ProgramSchedule = schedule;
                prog.IsRecord = true;
                prog.IsRepeatRecord = schedule.IsRepeat();
            }
        }

        private static void _Unhang(Program prog)
        {
            prog.ProgramSchedule = null;
            prog.IsRecord = false;
            prog.IsRepeatRecord = false;
        }

        private static void _Replace(Schedules list, Schedule schedule)
        {
            int index = list.FindIndex(s => s.ScheduleID == schedule.ScheduleID);
            if (index < 0)
            {
                list.Add(schedule);
            }
            else
            {
                list[index] = schedule;
            }
        }
    }

    /// <summary>
    /// EPG reply (SEARCH_EPG_CMD): the programmes of each requested channel.
    /// </summary>
    [XmlRoot("ChannelsIdWithPrograms")]
    public class ChannelsIdWithPrograms : List<ChannelIdWithPrograms>
    {
    }

    /// <summary>
    /// The programmes of one channel.
    /// </summary>
    public class ChannelIdWithPrograms
    {
        /// <summary>EPG id of the channel.</summary>
        public string ChannelId { get; set; }
        /// <summary>Its programmes.</summary>
        public Programs Programs { get; set; }
    }

    /// <summary>
    /// A list of programmes.
    /// </summary>
    [XmlRoot("Programs")]
    public class Programs : List<Program>
    {
        /// <summary>
        /// Moves the programmes that carry a schedule to the front, keeping the order within
        /// both groups.
        /// </summary>
        public void SchedulesFirst()
        {
            List<Program> scheduled = FindAll(p => p.ProgramSchedule != null);
            RemoveAll(p => p.ProgramSchedule != null);
            InsertRange(0, scheduled);
        }
    }

    /// <summary>
    /// A programme of the guide, or the programme a schedule or recording stands for.
    /// </summary>
    public class Program : VideoInfo
    {
        /// <summary>Programme id (unique within its channel).</summary>
        public string ID { get; set; }
        /// <summary>A schedule records it.</summary>
        [DefaultValue(false)]
        public bool IsRecord { get; set; }
        /// <summary>A series (repeating) schedule records it.</summary>
        [DefaultValue(false)]
        public bool IsRepeatRecord { get; set; }
        /// <summary>It belongs to a series.</summary>
        [DefaultValue(false)]
        public bool IsSeries { get; set; }
        /// <summary>It stands for a manual schedule's time slot.</summary>
        [DefaultValue(false)]
        public bool IsManualRecording { get; set; }
        /// <summary>The schedule the client hung on it, or null.</summary>
        [XmlIgnore]
        public Schedule ProgramSchedule { get; set; }
    }

    /// <summary>
    /// Descriptive information of a programme or recorded item.
    /// </summary>
    public class VideoInfo
    {
        /// <summary>Title.</summary>
        public string Title { get; set; }
        /// <summary>Description.</summary>
        public string ShortDesc { get; set; }
        /// <summary>Actors, separated by '/'.</summary>
        public string Actors { get; set; }
        /// <summary>Directors, separated by '/'.</summary>
        public string Directors { get; set; }
        /// <summary>Producers, separated by '/'.</summary>
        public string Producers { get; set; }
        /// <summary>Writers, separated by '/'.</summary>
        public string Writers { get; set; }
        /// <summary>Guests, separated by '/'.</summary>
        public string Guests { get; set; }
        /// <summary>Year of production (0 = unknown).</summary>
        [DefaultValue(0)]
        public int Year { get; set; }
        /// <summary>Season number (0 = none).</summary>
        [DefaultValue(0)]
        public int SeasonNum { get; set; }
        /// <summary>Episode number (0 = none).</summary>
        [DefaultValue(0)]
        public int EpisodeNum { get; set; }
        /// <summary>Language.</summary>
        public string Language { get; set; }
        /// <summary>Keywords.</summary>
        public string Keywords { get; set; }
        /// <summary>Start, Unix seconds UTC.</summary>
        public long StartTime { get; set; }
        /// <summary>Duration in seconds.</summary>
        public int Duration { get; set; }

        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsAction { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsAdult { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsComedy { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsDocumentary { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsDrama { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsEducational { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsHorror { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsKids { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsMovie { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsMusic { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsNews { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsReality { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsRomance { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsScifi { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsSerial { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsSoap { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsSpecial { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsSports { get; set; }
        /// <summary>Genre flag.</summary>
        [DefaultValue(false)] public bool IsThriller { get; set; }
        /// <summary>Broadcast in HD.</summary>
        [DefaultValue(false)] public bool IsHdtv { get; set; }
        /// <summary>First broadcast.</summary>
        [DefaultValue(false)] public bool IsPremiere { get; set; }
        /// <summary>A rerun.</summary>
        [DefaultValue(false)] public bool IsRepeat { get; set; }
    }
}
