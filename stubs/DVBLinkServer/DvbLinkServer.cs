// Stand-in for the DVBLink TV server: an HTTP server on 127.0.0.1 that answers the commands of the
// DVBLink.Mobile replacement (POST /<command> with the request as XML; 200 with the result as XML
// or an empty body; 400 bad parameter, 401 missing credentials, 404 unknown command). It serves
// the guide of its data file and keeps schedules, recordings, recorded items and streams in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using DVBLink.Mobile;
using Mobile = DVBLink.Mobile;

namespace DVBLinkServer
{
    /// <summary>
    /// The server stand-in; usable in-process (tests) or from <see cref="Program.Main"/>.
    /// </summary>
    public class DvbLinkServer : IDisposable
    {
        private const string ourHost = "127.0.0.1";
        private const string ourContainerID = "recorded_tv";
        private static readonly DateTime ourOrigin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly int myPort;
        private readonly string myUser;
        private readonly string myPassword;
        private readonly object myLock = new object();
        private readonly Channels myChannels = new Channels();
        private readonly Dictionary<string, Programs> myPrograms = new Dictionary<string, Programs>();
        private readonly Schedules mySchedules = new Schedules();
        private readonly Recordings myRecordings = new Recordings();
        private readonly HashSet<string> myRemovedRecordings = new HashSet<string>();
        private readonly MediaItems myItems = new MediaItems();
        private readonly Dictionary<long, Streamer> myStreams = new Dictionary<long, Streamer>();
        private int myLastScheduleID;
        private long myLastHandle;
        private HttpListener myListener;
        private Thread myThread;

        /// <summary>
        /// Reads the data file; programme times count from now. With a user, requests must carry
        /// that user and password as basic credentials.
        /// </summary>
        public DvbLinkServer(int port, string guideFile, string user = null, string password = null)
        {
            myPort = port;
            myUser = user;
            myPassword = password;
            long now = (long)(DateTime.UtcNow - ourOrigin).TotalSeconds;
            _Load(guideFile, now - now % 60);
        }

        /// <summary>Starts listening on http://127.0.0.1:port/.</summary>
        public void Start()
        {
            myListener = new HttpListener();
            myListener.Prefixes.Add(string.Format("http://{0}:{1}/", ourHost, myPort));
            myListener.Start();
            myThread = new Thread(_Loop) { IsBackground = true, Name = "DVBLink server stand-in" };
            myThread.Start();
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            if (myListener != null)
            {
                myListener.Close();
                myListener = null;
            }
            if (myThread != null)
            {
                myThread.Join(1000);
                myThread = null;
            }
        }

        /// <summary>The schedules now (a copy of the list).</summary>
        public Schedules Schedules
        {
            get { lock (myLock) { Schedules copy = new Schedules(); copy.AddRange(mySchedules); return copy; } }
        }

        /// <summary>The recordings now (a copy of the list).</summary>
        public Recordings Recordings
        {
            get { lock (myLock) { Recordings copy = new Recordings(); copy.AddRange(myRecordings); return copy; } }
        }

        /// <summary>The recorded items now (a copy of the list).</summary>
        public MediaItems RecordedItems
        {
            get { lock (myLock) { MediaItems copy = new MediaItems(); copy.AddRange(myItems); return copy; } }
        }

        private void _Load(string guideFile, long start)
        {
            GuideFile guide;
            using (StreamReader reader = new StreamReader(guideFile))
            {
                guide = (GuideFile)new XmlSerializer(typeof(GuideFile)).Deserialize(reader);
            }
            foreach (GuideChannel chan in guide.Channels)
            {
                myChannels.Add(new Channel { EpgChannelID = chan.EpgChannelID, Name = chan.Name, Number = chan.Number, Subnumber = chan.Subnumber });
                Programs progs = new Programs();
                progs.AddRange(chan.Programs);
                for (int i = 0; i < progs.Count; i++)
                {
                    Mobile.Program prog = progs[i];
                    prog.ID = chan.EpgChannelID + "-" + (i + 1);
                    prog.StartTime = start + prog.StartTime * 60;
                    prog.Duration *= 60;
                    prog.IsSeries = progs.FindAll(p => p.Title == prog.Title).Count > 1;
                }
                myPrograms[chan.EpgChannelID] = progs;
            }
            string urlBase = string.Format("http://{0}:{1}", ourHost, myPort + 1);
            for (int i = 0; i < guide.Recorded.Count; i++)
            {
                RecordedTv item = guide.Recorded[i];
                item.object_id = ourContainerID + "/" + (i + 1);
                item.parent_id = ourContainerID;
                item.StreamUrl = urlBase + item.StreamUrl;
                item.thumbnail = string.IsNullOrEmpty(item.thumbnail) ? null : urlBase + item.thumbnail;
                item.VideoInfo.StartTime = start + item.VideoInfo.StartTime * 60;
                item.VideoInfo.Duration *= 60;
                myItems.Add(item);
            }
        }

        private void _Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = myListener.GetContext();
                }
                catch
                {
                    return; // closed
                }
                // Each request on its own thread, so a slow client does not hold up the others.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        _Handle(context);
                    }
                    catch
                    {
                        // the client went away
                    }
                });
            }
        }

        /// <summary>A refused request: an HTTP status and a short text.</summary>
        private class Refusal : Exception
        {
            public Refusal(int status, string text) : base(text) { Status = status; }
            public int Status { get; private set; }
        }

        private void _Handle(HttpListenerContext context)
        {
            int status = 200;
            string reply;
            try
            {
                if (!_IsAuthorized(context.Request))
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"DVBLink\"");
                    throw new Refusal(401, "credentials required");
                }
                if (context.Request.HttpMethod != "POST")
                {
                    throw new Refusal(405, "POST expected");
                }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string command = context.Request.Url.AbsolutePath.Trim('/');
                lock (myLock)
                {
                    reply = DataProvider.Serialize(_Execute(command, body));
                }
            }
            catch (Refusal ex)
            {
                status = ex.Status;
                reply = ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                reply = ex.Message;
            }
            byte[] data = new UTF8Encoding(false).GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private bool _IsAuthorized(HttpListenerRequest request)
        {
            if (myUser == null)
            {
                return true;
            }
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
            {
                return false;
            }
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                return pair == myUser + ":" + myPassword;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one command on the state; answers the result object (null for none).
        /// </summary>
        private object _Execute(string command, string body)
        {
            switch (command)
            {
                case DataProvider.GET_CHANNELS_CMD:
                    return myChannels;
                case DataProvider.SEARCH_EPG_CMD:
                    return _SearchEpg(_Read<EpgSearcher>(body));
                case DataProvider.GET_SCHEDULES_CMD:
                    return mySchedules;
                case DataProvider.GET_RECORDINGS_CMD:
                    return myRecordings;
                case DataProvider.GET_OBJECT_CMD:
                    return _GetObject(_Read<MediaObjectRequester>(body));
                case DataProvider.REMOVE_OBJECT_CMD:
                    _RemoveObject(_Read<MediaObjectRemover>(body));
                    return null;
                case DataProvider.ADD_SCHEDULE_CMD:
                    _AddSchedule(_Read<Schedule>(body));
                    return null;
                case DataProvider.UPDATE_SCHEDULE_CMD:
                    _UpdateSchedule(_Read<update_schedule>(body));
                    return null;
                case DataProvider.REMOVE_SCHEDULE_CMD:
                    _RemoveSchedule(_Read<ScheduleRemover>(body));
                    return null;
                case DataProvider.REMOVE_RECORDING_CMD:
                    _RemoveRecording(_Read<RecordingRemover>(body));
                    return null;
                case DataProvider.PLAY_CHANNEL_CMD:
                    return _Play(_Read<RequestStream>(body));
                case DataProvider.STOP_CHANNEL_CMD:
                    _Stop(_Read<StopStream>(body));
                    return null;
                default:
                    throw new Refusal(404, "unknown command: " + command);
            }
        }

        private static T _Read<T>(string body) where T : class
        {
            T request;
            try
            {
                request = DataProvider.Deserialize<T>(body);
            }
            catch (InvalidOperationException)
            {
                throw new Refusal(400, "unreadable " + typeof(T).Name);
            }
            if (request == null)
            {
                throw new Refusal(400, "missing " + typeof(T).Name);
            }
            return request;
        }

        private Programs _ProgramsOf(string channelID)
        {
            Programs progs;
            if (channelID == null || !myPrograms.TryGetValue(channelID, out progs))
            {
                throw new Refusal(400, "unknown channel: " + channelID);
            }
            return progs;
        }

        private ChannelsIdWithPrograms _SearchEpg(EpgSearcher request)
        {
            if (request.ChannelIDs == null || request.ChannelIDs.Count == 0)
            {
                throw new Refusal(400, "no channels to search");
            }
            ChannelsIdWithPrograms result = new ChannelsIdWithPrograms();
            foreach (string id in request.ChannelIDs)
            {
                result.Add(new ChannelIdWithPrograms { ChannelId = id, Programs = _ProgramsOf(id) });
            }
            return result;
        }

        private MediaObject _GetObject(MediaObjectRequester request)
        {
            MediaObject result = new MediaObject();
            if (string.IsNullOrEmpty(request.ObjectID))
            {
                result.Containers.Add(new MediaContainer { object_id = ourContainerID, parent_id = string.Empty, name = "Recorded TV" });
            }
            else if (request.ObjectID == ourContainerID)
            {
                result.Items.AddRange(myItems);
            }
            else
            {
                throw new Refusal(400, "unknown object: " + request.ObjectID);
            }
            return result;
        }

        private void _RemoveObject(MediaObjectRemover request)
        {
            if (myItems.RemoveAll(m => m.object_id == request.object_id) == 0)
            {
                throw new Refusal(400, "unknown object: " + request.object_id);
            }
        }

        private void _AddSchedule(Schedule schedule)
        {
            if (schedule.Manual != null)
            {
                _ProgramsOf(schedule.Manual.ChannelID);
                if (schedule.Manual.Duration <= 0 || schedule.Manual.StartTime <= 0)
                {
                    throw new Refusal(400, "manual schedule needs a start and a duration");
                }
            }
            else if (schedule.ByEpg != null)
            {
                if (_ProgramsOf(schedule.ByEpg.ChannelID).Find(p => p.ID == schedule.ByEpg.ProgramID) == null)
                {
                    throw new Refusal(400, "unknown programme: " + schedule.ByEpg.ProgramID);
                }
            }
            else
            {
                throw new Refusal(400, "schedule is neither by EPG nor manual");
            }
            schedule.ScheduleID = (++myLastScheduleID).ToString();
            mySchedules.Add(schedule);
            _MakeRecordings(schedule);
        }

        private Schedule _FindSchedule(string scheduleID)
        {
            Schedule schedule = mySchedules.Find(s => s.ScheduleID == scheduleID);
            if (schedule == null)
            {
                throw new Refusal(400, "unknown schedule: " + scheduleID);
            }
            return schedule;
        }

        private void _UpdateSchedule(update_schedule request)
        {
            if (request.Schedule == null)
            {
                throw new Refusal(400, "missing schedule");
            }
            Schedule schedule = _FindSchedule(request.Schedule.ScheduleID);
            if (schedule.ByEpg != null && request.Schedule.ByEpg != null)
            {
                schedule.ByEpg.RecordingsToKeep = request.Schedule.ByEpg.RecordingsToKeep;
                schedule.ByEpg.IsNewOnly = request.Schedule.ByEpg.IsNewOnly;
                schedule.ByEpg.IsRecordAnyTime = request.Schedule.ByEpg.IsRecordAnyTime;
            }
            else if (schedule.Manual != null && request.Schedule.Manual != null)
            {
                schedule.Manual.RecordingsToKeep = request.Schedule.Manual.RecordingsToKeep;
            }
            else
            {
                throw new Refusal(400, "schedule kind differs: " + schedule.ScheduleID);
            }
            _MakeRecordings(schedule);
        }

        private void _RemoveSchedule(ScheduleRemover request)
        {
            Schedule schedule = _FindSchedule(request.ScheduleID);
            mySchedules.Remove(schedule);
            myRecordings.RemoveAll(r => r.ScheduleID == schedule.ScheduleID);
            _MarkPrograms();
        }

        private void _RemoveRecording(RecordingRemover request)
        {
            if (myRecordings.RemoveAll(r => r.RecordingID == request.RecordingID) == 0)
            {
                throw new Refusal(400, "unknown recording: " + request.RecordingID);
            }
            myRemovedRecordings.Add(request.RecordingID);
            _MarkPrograms();
        }

        /// <summary>
        /// (Re)makes the schedule's recordings, leaving out the ones removed before: a one-off its
        /// programme; a series the channel's programmes of that title, at any time or within an hour
        /// of the programme's time of day, reruns left out when new only (the chosen programme
        /// always in); a manual one its time slot, on each chosen weekday of the coming week when it
        /// repeats.
        /// </summary>
        private void _MakeRecordings(Schedule schedule)
        {
            myRecordings.RemoveAll(r => r.ScheduleID == schedule.ScheduleID);
            if (schedule.Manual != null)
            {
                ManualSchedule manual = schedule.Manual;
                DateTime first = ourOrigin.AddSeconds(manual.StartTime).ToLocalTime();
                for (int day = 0; day < (manual.IsRepeat() ? 7 : 1); day++)
                {
                    DateTime local = first.AddDays(day);
                    if (manual.IsRepeat() && (manual.DayMask & (1 << (int)local.DayOfWeek)) == 0)
                    {
                        continue;
                    }
                    Mobile.Program prog = new Mobile.Program();
                    schedule.Fill(prog);
                    prog.StartTime = (long)(local.ToUniversalTime() - ourOrigin).TotalSeconds;
                    _AddRecording(schedule, prog.StartTime.ToString(), prog);
                }
            }
            else
            {
                ByEpgSchedule epg = schedule.ByEpg;
                Programs progs = _ProgramsOf(epg.ChannelID);
                Mobile.Program chosen = progs.Find(p => p.ID == epg.ProgramID);
                foreach (Mobile.Program prog in progs)
                {
                    bool inSeries = epg.IsRepeat && prog.Title == chosen.Title
                        && (epg.IsRecordAnyTime || _SameTimeOfDay(prog, chosen))
                        && !(epg.IsNewOnly && prog.IsRepeat);
                    if (prog == chosen || inSeries)
                    {
                        _AddRecording(schedule, prog.ID, prog);
                    }
                }
            }
            _MarkPrograms();
        }

        private void _AddRecording(Schedule schedule, string key, Mobile.Program prog)
        {
            string id = schedule.ScheduleID + "-" + key;
            if (!myRemovedRecordings.Contains(id))
            {
                myRecordings.Add(new Recording { RecordingID = id, ScheduleID = schedule.ScheduleID, ChannelID = schedule.EpgChannelID, Program = prog });
            }
        }

        private static bool _SameTimeOfDay(Mobile.Program a, Mobile.Program b)
        {
            long diff = Math.Abs(a.StartTime - b.StartTime) % 86400;
            return Math.Min(diff, 86400 - diff) <= 3600;
        }

        /// <summary>
        /// Marks the guide's programmes with the schedules that record them.
        /// </summary>
        private void _MarkPrograms()
        {
            foreach (Programs progs in myPrograms.Values)
            {
                foreach (Mobile.Program prog in progs)
                {
                    prog.IsRecord = false;
                    prog.IsRepeatRecord = false;
                }
            }
            foreach (Recording rec in myRecordings)
            {
                if (!rec.Program.IsManualRecording)
                {
                    rec.Program.IsRecord = true;
                    rec.Program.IsRepeatRecord |= mySchedules.Find(s => s.ScheduleID == rec.ScheduleID).IsRepeat();
                }
            }
        }

        private Streamer _Play(RequestStream request)
        {
            _ProgramsOf(request.ChannelID);
            string url = string.Format("http://{0}:{1}/dvblink/direct?client={2}&channel={3}",
                ourHost, myPort + 1, Uri.EscapeDataString(request.ClientID ?? string.Empty), Uri.EscapeDataString(request.ChannelID));
            if (request.Transcoder != null)
            {
                url += string.Format("&transcoder={0}&height={1}&width={2}&bitrate={3}&lng={4}",
                    request.StreamType, request.Transcoder.Height, request.Transcoder.Width, request.Transcoder.Bitrate, request.Transcoder.AudioTrack);
            }
            Streamer streamer = new Streamer { ChannelHandle = ++myLastHandle, Url = url };
            myStreams[streamer.ChannelHandle] = streamer;
            return streamer;
        }

        private void _Stop(StopStream request)
        {
            if (!myStreams.Remove(request.ChannelHandle))
            {
                throw new Refusal(400, "unknown stream: " + request.ChannelHandle);
            }
        }
    }
}
