// Replaces the DVBLink client library's request objects (ChannelsRequest, ChannelIDList,
// EpgSearcher, SchedulesRequest, RecordingsRequest, MediaObjectRequester, MediaObjectRemover,
// ScheduleRemover, RecordingRemover, update_schedule, RequestStream, StopStream, Streamer,
// Transcoder, ProcessingPriority). Each is sent as XML; what only the client reads back from its
// own request (priority, filter) is [XmlIgnore].
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DVBLink.Mobile
{
    /// <summary>
    /// Marks the requests of a one-channel resync with that channel.
    /// </summary>
    public class ProcessingPriority
    {
        /// <summary>For XML.</summary>
        public ProcessingPriority()
        {
        }
        /// <summary>Priority for the channel.</summary>
        public ProcessingPriority(string channelID)
        {
            EpgChannelID = channelID;
        }
        /// <summary>EPG channel id.</summary>
        public string EpgChannelID { get; set; }
    }

    /// <summary>
    /// Request of GET_CHANNELS_CMD.
    /// </summary>
    public class ChannelsRequest
    {
        /// <summary>A request for channels and, afterwards, the guide.</summary>
        public ChannelsRequest()
        {
        }
        /// <summary>A request; channelsOnly tells the client not to go on to the guide.</summary>
        public ChannelsRequest(bool channelsOnly)
        {
            ChannelsOnly = channelsOnly;
        }
        /// <summary>Only the channels are wanted.</summary>
        public bool ChannelsOnly { get; set; }
    }

    /// <summary>
    /// A list of EPG channel ids.
    /// </summary>
    [XmlRoot("ChannelIDList")]
    public class ChannelIDList : List<string>
    {
        /// <summary>An empty list.</summary>
        public ChannelIDList()
        {
        }
        /// <summary>A list of one channel.</summary>
        public ChannelIDList(string channelID)
        {
            Add(channelID);
        }
    }

    /// <summary>
    /// Request of SEARCH_EPG_CMD: the programmes of some channels.
    /// </summary>
    public class EpgSearcher
    {
        /// <summary>For XML.</summary>
        public EpgSearcher()
        {
        }
        /// <summary>The programmes of these channels.</summary>
        public EpgSearcher(ChannelIDList channelIds)
        {
            ChannelIDs = channelIds;
        }
        /// <summary>EPG channel ids.</summary>
        public ChannelIDList ChannelIDs { get; set; }
        /// <summary>Client side: the resync's channel, or null.</summary>
        [XmlIgnore]
        public ProcessingPriority Priority { get; set; }
    }

    /// <summary>
    /// Request of GET_SCHEDULES_CMD (the reply holds all schedules).
    /// </summary>
    public class SchedulesRequest
    {
        /// <summary>For XML.</summary>
        public SchedulesRequest()
        {
        }
        /// <summary>Schedules for a sync (priority null for all channels).</summary>
        public SchedulesRequest(ProcessingPriority priority)
        {
            Priority = priority;
        }
        /// <summary>Schedules to find the given one again (after adding or updating it).</summary>
        public SchedulesRequest(Schedule filter)
        {
            Filter = filter;
        }
        /// <summary>Client side: the schedule looked for.</summary>
        [XmlIgnore]
        public Schedule Filter { get; set; }
        /// <summary>Client side: the resync's channel, or null.</summary>
        [XmlIgnore]
        public ProcessingPriority Priority { get; set; }
    }

    /// <summary>
    /// Request of GET_RECORDINGS_CMD.
    /// </summary>
    public class RecordingsRequest
    {
        /// <summary>For XML.</summary>
        public RecordingsRequest()
        {
        }
        /// <summary>Recordings for a sync (priority null for all channels).</summary>
        public RecordingsRequest(ProcessingPriority priority)
        {
            Priority = priority;
        }
        /// <summary>Client side: the resync's channel, or null.</summary>
        [XmlIgnore]
        public ProcessingPriority Priority { get; set; }
    }

    /// <summary>
    /// Request of GET_OBJECT_CMD: what lies below a recorded-items object ("" = the root).
    /// </summary>
    public class MediaObjectRequester
    {
        /// <summary>For XML.</summary>
        public MediaObjectRequester()
        {
        }
        /// <summary>The object below which to look, on the given server.</summary>
        public MediaObjectRequester(string objectID, string server, ProcessingPriority priority)
        {
            ObjectID = objectID;
            Server = server;
            Priority = priority;
        }
        /// <summary>Object id ("" = root).</summary>
        public string ObjectID { get; set; }
        /// <summary>Server address the client uses.</summary>
        public string Server { get; set; }
        /// <summary>Client side: the resync's channel, or null.</summary>
        [XmlIgnore]
        public ProcessingPriority Priority { get; set; }
    }

    /// <summary>
    /// Request of REMOVE_OBJECT_CMD.
    /// </summary>
    public class MediaObjectRemover
    {
        /// <summary>For XML.</summary>
        public MediaObjectRemover()
        {
        }
        /// <summary>Remove the recorded item of the channel.</summary>
        public MediaObjectRemover(string objectID, string channelID)
        {
            object_id = objectID;
            ChannelID = channelID;
        }
        /// <summary>Object id.</summary>
        public string object_id { get; set; }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
    }

    /// <summary>
    /// Request of REMOVE_SCHEDULE_CMD.
    /// </summary>
    public class ScheduleRemover
    {
        /// <summary>For XML.</summary>
        public ScheduleRemover()
        {
        }
        /// <summary>Remove the schedule of the channel.</summary>
        public ScheduleRemover(string scheduleID, string channelID)
        {
            ScheduleID = scheduleID;
            ChannelID = channelID;
        }
        /// <summary>Schedule id.</summary>
        public string ScheduleID { get; set; }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
    }

    /// <summary>
    /// Request of REMOVE_RECORDING_CMD.
    /// </summary>
    public class RecordingRemover
    {
        /// <summary>For XML.</summary>
        public RecordingRemover()
        {
        }
        /// <summary>Remove the recording that the schedule made.</summary>
        public RecordingRemover(string recordingID, Schedule schedule)
        {
            RecordingID = recordingID;
            Schedule = schedule;
        }
        /// <summary>Recording id.</summary>
        public string RecordingID { get; set; }
        /// <summary>Its schedule.</summary>
        public Schedule Schedule { get; set; }
    }

    /// <summary>
    /// Request of UPDATE_SCHEDULE_CMD: new recording choices for the schedule with this ScheduleID.
    /// </summary>
    public class update_schedule
    {
        /// <summary>For XML.</summary>
        public update_schedule()
        {
        }
        /// <summary>Update to this schedule's recording choices.</summary>
        public update_schedule(Schedule schedule)
        {
            Schedule = schedule;
        }
        /// <summary>The schedule.</summary>
        public Schedule Schedule { get; set; }
    }

    /// <summary>
    /// Transcoding of a live stream.
    /// </summary>
    public class Transcoder
    {
        /// <summary>Picture height.</summary>
        public int Height { get; set; }
        /// <summary>Picture width.</summary>
        public int Width { get; set; }
        /// <summary>Bitrate.</summary>
        public int Bitrate { get; set; }
        /// <summary>Audio language.</summary>
        public string AudioTrack { get; set; }
    }

    /// <summary>
    /// Request of PLAY_CHANNEL_CMD.
    /// </summary>
    public class RequestStream
    {
        /// <summary>Stream type: H.264 transport stream over HTTP with timeshift.</summary>
        public const string H264TS_HTTP_TIMESHIFT_TYPE = "h264ts_http_timeshift";

        /// <summary>For XML.</summary>
        public RequestStream()
        {
        }
        /// <summary>A stream of the channel for the client.</summary>
        public RequestStream(string channelID, string clientID, string streamType, Transcoder transcoder = null)
        {
            ChannelID = channelID;
            ClientID = clientID;
            StreamType = streamType;
            Transcoder = transcoder;
        }
        /// <summary>EPG channel id.</summary>
        public string ChannelID { get; set; }
        /// <summary>Client id.</summary>
        public string ClientID { get; set; }
        /// <summary>Stream type.</summary>
        public string StreamType { get; set; }
        /// <summary>Transcoding, or null.</summary>
        public Transcoder Transcoder { get; set; }
    }

    /// <summary>
    /// Request of STOP_CHANNEL_CMD.
    /// </summary>
    public class StopStream
    {
        /// <summary>For XML.</summary>
        public StopStream()
        {
        }
        /// <summary>Stop the stream with this handle.</summary>
        public StopStream(long channelHandle)
        {
            ChannelHandle = channelHandle;
        }
        /// <summary>Handle from the Streamer.</summary>
        public long ChannelHandle { get; set; }
    }

    /// <summary>
    /// Reply of PLAY_CHANNEL_CMD.
    /// </summary>
    public class Streamer
    {
        /// <summary>Handle to stop the stream with.</summary>
        public long ChannelHandle { get; set; }
        /// <summary>URL of the stream.</summary>
        public string Url { get; set; }
    }
}
