/*
 * Keeps a per-channel model of the DVBLink server's channels, EPG programs, schedules, recordings
 * and recorded media, and hands it to a ProcessListingTimer. A channels request starts a chain:
 * each server reply arrives through DataProcessing, one Process overload merges it into
 * myLastChannels, and that overload then issues the next request (EPG search, schedules,
 * recordings, media objects) with the same priority. A non-null priority narrows every stage to
 * one channel, which is how ResyncChannel refreshes a single channel. The last stage queues the
 * selected channels on the timer. Record and remove calls send edits; a null or empty reply to one
 * of them triggers immediate timer work or a filtered re-read of schedules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DVBLink.Mobile;
using System.Threading;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using DVBLink_for_Outlook;
using Mobile = DVBLink.Mobile;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl.Provider
{
    /// <summary>
    /// Dvbllink api interface object
    /// </summary>
    public class DVBLinkEpgProvider: DVBLinkBaseProvider
    {
        /// <summary>
        /// Null until a GetChannels call passes a folder, and while it is null _DataProcessing
        /// ignores every reply.
        /// </summary>
        private MAPI.MAPIFolderWrapper myRootFolder; // synchronized folder
        /// <summary>
        /// Built up stage by stage: Process(Channels) replaces it, and later stages attach
        /// programs, schedules, recordings and media items to its entries.
        /// </summary>
        private Mobile.Channels myLastChannels;
        /// <summary>
        /// Created lazily by StartProcessing and set back to null by Cancel; every Process overload
        /// returns early while it is null, so a cancelled provider stops the chain.
        /// </summary>
        private Processor.ProcessListingTimer myProcessTimer; // timer for processing channels epg events
        /// <summary>
        /// Keeps the last filtered channel list on disk, so that GetChannels can restore it before,
        /// or instead of, asking the server.
        /// </summary>
        private Utils.BackupRestoreTempFile myChannelsBackup; // backup restore instance
        /// <summary>
        /// Constructor.
        /// </summary>
        public DVBLinkEpgProvider(DVBLinkParams dvbParams = null, IDataProvider provider = null) : base(dvbParams, provider)
        {
            // The file name is the add-in settings key plus a fixed suffix, and the file is read
            // and written as Mobile.Channels.
            myChannelsBackup = new Utils.BackupRestoreTempFile(ThisAddIn.ourSettingKey + "DVBLinkChannelBackup.xml", typeof(Mobile.Channels));
        }
        ~DVBLinkEpgProvider()
        {
            // Dispose cancels the queue and the timer, so a finalized provider stops the timer
            // too.
            Dispose();
        }
        #region channels processing
        /// <summary>
        /// Returns the live list rather than a copy; it is null until a restore or a channels reply
        /// succeeds.
        /// </summary>
        public Mobile.Channels Channels
        {
            get { return myLastChannels; }
        }
        /// <summary>
        /// Only the first key is checked, so it decides for the whole set; null or empty keys give
        /// false.
        /// </summary>
        public bool CanProcessRequests(AddinImpl.Listing.EpgListingKeys keys)
        {
            if (keys == null || keys.Count < 1)
            {
                return false;
            }
            return CanProcessRequests(keys[0].EpgChannelID);
        }
        /// <summary>
        /// Matches on EpgChannelID against the current list and returns null before any channels
        /// are known.
        /// </summary>
        public Mobile.Channel GetChannel(string channelId)
        {
            if (myLastChannels == null)
            {
                return null;
            }
            return myLastChannels.Find(bk => bk.EpgChannelID == channelId);
        }
        public bool CanProcessRequests(string channelId)
        {
            return GetChannel(channelId) != null;
        }

        /// <summary>
        /// Uses the first key's channel; it returns an empty string rather than null when there are
        /// no keys or the channel is unknown.
        /// </summary>
        public string GetChannelName(AddinImpl.Listing.EpgListingKeys keys)
        {
            if (keys != null && keys.Count > 0)
            {
                return GetChannelName(keys[0]);
            }
            return string.Empty;
        }
        public string GetChannelName(AddinImpl.Listing.EpgListingKey key)
        {
            return GetChannelName(key.EpgChannelID);
        }
        public string GetChannelName(string channelId)
        {
            Mobile.Channel chan = GetChannel(channelId);
            if (chan == null)
            {
                return string.Empty;
            }
            return chan.Name;
        }
        #endregion

        #region Cancel this
        /// <summary>
        /// Cancel runs first so the timer is released before the base class cleans up.
        /// </summary>
        public override void Dispose()
        {
            Cancel();
            base.Dispose();
        }
        #endregion

        #region Timer processing
        /// <summary>
        /// Reuses an existing timer and passes only the priority flag to it; a new timer is built
        /// only after a Cancel or on first use.
        /// </summary>
        private void StartProcessing(bool highPrio)
        {
            if (myProcessTimer == null)
            {
                myProcessTimer = new AddinImpl.Processor.ProcessListingTimer(this, 500, 1);
            }
            myProcessTimer.StartProcessing(highPrio);
        }
        /// <summary>
        /// Busy while the base class still has work or the timer reports work in progress.
        /// </summary>
        public override bool IsBusy()
        {
            if (base.IsBusy())
            {
                return true;
            }
            return ((myProcessTimer != null) && (myProcessTimer.IsBusy()));
        }
        /// <summary>
        /// Disposing and nulling the timer makes the Process stages stop; the next StartProcessing
        /// call builds a fresh timer.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (myProcessTimer != null)
            {
                myProcessTimer.Dispose();
                myProcessTimer = null;
            }
        }
        #endregion

        #region Object requests
        public DVBLinkParams GetMediaObjects(string objectID, Mobile.ProcessingPriority priority)
        {
            // An empty objectID is what Process(Recordings) passes to start at the top of the
            // media object tree; the priority is carried to the reply handler.
            return GetMediaObject(new Mobile.MediaObjectRequester(objectID, this.DVBLinkParams.Server, priority));
        }
        #endregion

        #region get channels&programlisting
        /// <summary>
        /// With RestoreOnly set and a readable backup, the channels come from disk and no request
        /// is sent, so null is returned. Otherwise a ChannelsRequest is queued, and its
        /// channelsOnly flag later decides whether EPG is fetched.
        /// </summary>
        public DVBLinkParams GetChannels(bool channelsOnly, bool RestoreOnly, Microsoft.Office.Interop.Outlook.MAPIFolder rootFolder)
        {
            // Passing null keeps the current folder and timer, so replies are handled only if an
            // earlier call set a folder.
            if (rootFolder != null)
            {
                StartProcessing(false);
                myRootFolder = new MAPI.MAPIFolderWrapper(rootFolder);
            }
            try
            {
                // A failed restore is ignored and leaves the previous myLastChannels in place.
                myLastChannels = myChannelsBackup.Restore() as Mobile.Channels;
            }
            catch
            {
            }
            if ((myLastChannels != null) && (RestoreOnly == true))
            {
                Logger.LogInfo(string.Format("{0} channels restored from {1}. Sync EPG on start disabled.", myLastChannels.Count.ToString(), myChannelsBackup.ResultFullFileName), false);
                return null;
            }
            return GetChannels(new ChannelsRequest(channelsOnly));
        }
        /// <summary>
        /// Always asks the server and never restores; highPrio affects the timer only when a folder
        /// is given.
        /// </summary>
        public DVBLinkParams GetChannels(Microsoft.Office.Interop.Outlook.MAPIFolder rootFolder, bool highPrio)
        {
            if (rootFolder != null)
            {
                StartProcessing(highPrio);
                myRootFolder = new MAPI.MAPIFolderWrapper(rootFolder);
            }
            return GetChannels(new ChannelsRequest());
        }
        public void GetSchedules(Mobile.ProcessingPriority priority)
        {
            base.GetSchedules(new SchedulesRequest(priority));
        }
        /// <summary>
        /// A non-null schedule becomes the filter whose reply is matched by UserParam in
        /// _DataProcessing; with null, the reply goes to the normal Process stage.
        /// </summary>
        public void GetSchedules(Mobile.Schedule sched = null)
        {
            base.GetSchedules(new SchedulesRequest(sched));
        }

        #endregion

        #region Removings
        public void RemoveSchedule(AddinImpl.Listing.EpgListingKeys listingKeys)
        {
            foreach (var i in listingKeys)
            {
                RemoveSchedule(i);
            }
        }
        /// <summary>
        /// Keys without a schedule are skipped quietly.
        /// </summary>
        public void RemoveSchedule(AddinImpl.Listing.EpgListingKey listingKey)
        {
            if (listingKey.ItemSchedule != null)
            {
                RemoveSchedule(new ScheduleRemover(listingKey.ItemSchedule.ScheduleID, listingKey.EpgChannelID));
            }
        }
        public void RemoveRecording(AddinImpl.Listing.EpgListingKeys listingKeys)
        {
            foreach (var i in listingKeys)
            {
                RemoveRecording(i);
            }
        }
        /// <summary>
        /// A one-off schedule is removed as a whole, which also drops its recording. For a
        /// repeating schedule, or a key without one, only this recording is removed so that the
        /// series stays.
        /// </summary>
        public void RemoveRecording(AddinImpl.Listing.EpgListingKey listingKey)
        {
            if (!string.IsNullOrEmpty(listingKey.RecordingID))
            {
                if (listingKey.ItemSchedule != null && !listingKey.ItemSchedule.IsRepeat())
                {
                    RemoveSchedule(listingKey);
                }
                else
                {
                    RemoveRecording(new RecordingRemover(listingKey.RecordingID, listingKey.ItemSchedule));
                }
            }
        }

        public void RemoveMediaObject(AddinImpl.Listing.EpgListingKey listingKey)
        {
            if (!string.IsNullOrEmpty(listingKey.MediaObjectID))
            {
                RemoveMediaObject(new MediaObjectRemover(listingKey.MediaObjectID, listingKey.EpgChannelID));
            }
        }
        public void RemoveMediaObject(AddinImpl.Listing.EpgListingKeys listingKeys)
        {
            foreach (var i in listingKeys)
            {
                RemoveMediaObject(i);
            }
        }
        #endregion

        #region Record
        /// <summary>
        /// Passing the setting makes each key a series record; see Record for how existing
        /// schedules are handled.
        /// </summary>
        public void RecordSeries(AddinImpl.Listing.EpgListingKeys listingKeys, Mobile.ScheduleSetting setting)
        {
            foreach (var i in listingKeys)
            {
                Record(i, setting);
            }
        }
        public void Record(AddinImpl.Listing.EpgListingKeys listingKeys)
        {
            foreach (var i in listingKeys)
            {
                Record(i);
            }
        }

        /// <summary>
        /// Add a record.
        /// </summary>
        /// <param name="listingKey">Key of a listing.</param>
        /// <param name="setting">Setting or default null.</param>
        void Record(AddinImpl.Listing.EpgListingKey listingKey, Mobile.ScheduleSetting setting = null)
        {
            // Keys without both a program id and a channel id are ignored.
            if (listingKey.HasProgramID && listingKey.HasChannelID)
            {
                // Already-scheduled key: with no setting there is nothing to change. A one-off
                // schedule is removed and then re-added below with the new setting. A series whose
                // parameters differ is updated in place. A series with equal parameters falls
                // through and is added again, leaving duplicate handling to the server.
                if (listingKey.ItemSchedule != null)
                {
                    if (setting == null)
                    {
                        return;
                    }
                    if (!listingKey.ItemSchedule.IsRepeat())
                    {
                        RemoveSchedule(listingKey);
                    }
                    else if (!listingKey.ItemSchedule.EqualRecordingParams(setting))
                    {
                        // The setting is copied onto the existing schedule, which keeps its id, so
                        // the update targets the same server entry.
                        setting.Fill(listingKey.ItemSchedule);
                        UpdateSchedule(new update_schedule(listingKey.ItemSchedule));
                        return;
                    }
                }

                Mobile.Schedule req = new Schedule();
                req.IsForceAdd = false;    // leave false - the server will take care for duplicate schedule identity
                // The third argument is true only when a setting is given, so a plain Record asks
                // for a single showing.
                req.ByEpg = new ByEpgSchedule(listingKey.EpgChannelID, listingKey.EpgProgramID, setting != null);
                if (setting != null)
                {
                    setting.Fill(req); //fill up settings
                }
                // This fresh id is how the later schedules reply is matched back to this request
                // in _DataProcessing.
                req.UserParam = Guid.NewGuid().ToString();
                AddSchedule(req);
            }
        }
        /// <summary>
        /// The start time is converted from UTC with ProcessListingData.FromUTC before it goes into
        /// the manual schedule; other fields keep the Schedule defaults.
        /// </summary>
        public Mobile.Schedule CreateDefaultManualRequest(AddinImpl.Listing.EpgListingKey listingKey, DateTime startTimeUTC)
        {
            return new Schedule(
                  new ManualSchedule(
                        listingKey.EpgChannelID,
                        Processor.ProcessListingData.FromUTC(startTimeUTC)));
        }
        public void RecordManual(Mobile.Schedule request)
        {
            request.IsForceAdd = false;    // leave false - the server will take care for duplicate schedule identity
            // As in Record, the id lets the schedules reply find the schedule this call created.
            request.UserParam = Guid.NewGuid().ToString();
            AddSchedule(request);
        }

        #endregion

        #region recordings
        public void GetRecordings(Mobile.ProcessingPriority prio)
        {
            base.GetRecordings(new RecordingsRequest(prio));
        }
        #endregion

        #region Folders processing

        /// <summary>
        /// Not thread safe: for use on the Outlook (MAPI) thread only.
        /// </summary>
        /// <param name="chan">Channel.</param>
        public MAPI.MAPIFolderWrapper GetCreateFolderFor(Mobile.Channel chan)
        {
            return GetCreateFolderFor(chan.EpgChannelID, chan.Name);
        }
        /// <summary>
        /// Not thread safe: for use on the Outlook (MAPI) thread only.
        /// </summary>
        /// <param name="id">Id of the channel.</param>
        /// <param name="name">Name of the channel.</param>
        public MAPI.MAPIFolderWrapper GetCreateFolderFor(string id, string name)
        {
            // Returns null before any folder was given to GetChannels.
            if (myRootFolder == null)
            {
                return null;
            }

            Logger.LogInfo("Preparing folder for:"+ name, false);
            // Channel folders are found by the tag prefix plus the channel id, so a renamed
            // channel keeps its folder, while the name is used only when creating the folder.
            return myRootFolder.GetCreateSubFolder(Processor.ProcessListingData.ourFolderChannelTag + id, name);
        }
        /// <summary>
        /// Not thread safe: for use on the Outlook (MAPI) thread only.
        /// </summary>
        /// <param name="id">Id of the channel or their name.</param>
        public MAPI.MAPIFolderWrapper GetFolderFor(string id)
        {
            if (myRootFolder == null)
            {
                return null;
            }
            return myRootFolder.GetSubFolder(Processor.ProcessListingData.ourFolderChannelTag + id);
        }

        public bool IsRootFolderValid()
        {
            try
            {
                // Resolves the folder again through the session by its entry and store ids; any
                // exception, such as a deleted folder or a lost store, is treated as invalid.
                return ((myRootFolder != null) && (myRootFolder.MAPIFolder.Session.GetFolderFromID(myRootFolder.MAPIFolder.EntryID, myRootFolder.MAPIFolder.StoreID) != null));
            }
            catch
            {
            }
            return false;
        }
        #endregion
        #region Process result
        /// <summary>
        /// First stage. Channels without an id or a name, and those listed in the DisabledChannels
        /// setting, are dropped. The old list, with its programs and schedules, is replaced, the
        /// result is backed up, and EPG for every kept channel is requested unless channelsOnly is
        /// set.
        /// </summary>
        private void Process(Mobile.Channels channels, bool channelsOnly)
        {
            if (myProcessTimer == null)
            {
                return;
            }
            Logger.LogInfo("Preparing channels", false);
            // The filter is skipped when the setting is null or empty, so every channel with an id
            // and a name is kept.
            bool needFilter = ((Properties.Settings.Default.DisabledChannels != null) && (Properties.Settings.Default.DisabledChannels.Count > 0));
            ChannelIDList channelIds = new ChannelIDList(); // list of channelids

            myLastChannels = new Mobile.Channels();
            foreach (var chan in channels)
            {
                if (!string.IsNullOrEmpty(chan.EpgChannelID) && !string.IsNullOrEmpty(chan.Name))
                {
                    if ((needFilter == false) || (!Properties.Settings.Default.DisabledChannels.Contains(chan.EpgChannelID)))
                    {
                        myLastChannels.Add(chan);
                        channelIds.Add(chan.EpgChannelID);
                    }
                }
            }
            if (channelsOnly == true)
            {
                Logger.LogInfo(myLastChannels.Count.ToString() + " channels processed. Sync EPG on start disabled.", false);
            }
            else
            {
                Logger.LogInfo(myLastChannels.Count.ToString() + " channels processed", false);
            }

            // An empty result is neither backed up nor searched, so an earlier backup is never
            // overwritten with nothing.
            if (channelIds.Count > 0)
            {
                try
                {
                    // Backup failures are ignored; they only affect the next restore.
                    myChannelsBackup.Backup(myLastChannels); // backup channels
                }
                catch
                {
                }
                if (channelsOnly == false) // request programs listings
                {
                    SearchEpg(new Mobile.EpgSearcher(channelIds));
                }
            }
        }
        /// <summary>
        /// Second stage: copies each channel's programs onto the matching known channel, replacing
        /// older ones, then requests schedules with the same priority. Entries for unknown channels
        /// are dropped.
        /// </summary>
        private void Process(Mobile.ChannelsIdWithPrograms channelsProgram, Mobile.ProcessingPriority prio)
        {
            if ((myLastChannels == null) || (myProcessTimer == null))
            {
                return;
            }
            Logger.LogInfo("Preparing Epg", false);
            foreach (var chanEpg in channelsProgram)
            {
                if ((chanEpg.Programs != null) && (!string.IsNullOrEmpty(chanEpg.ChannelId)))
                {
                    // A null priority means a full sync. Otherwise only the channel named by the
                    // priority is touched, as set up by _ResyncChannel.
                    if ((prio == null)||(chanEpg.ChannelId == prio.EpgChannelID))
                    {
                        var chan = myLastChannels.Find(bk => bk.EpgChannelID == chanEpg.ChannelId);
                        if (chan != null)
                        {
                            chan.Programs = chanEpg.Programs;
                        }
                    }
                }
            }
            // Requested even when no entry matched, so the chain goes on to the timer.
            GetSchedules(prio);
        }
        /// <summary>
        /// Third stage: adds each schedule to its channel through AddSchedule, then requests
        /// recordings. Schedules for unknown or filtered-out channels are skipped.
        /// </summary>
        private void Process(Mobile.Schedules schedules, Mobile.ProcessingPriority prio)
        {
            if ((myLastChannels == null) || (myProcessTimer == null))
            {
                return;
            }
            Logger.LogInfo("Preparing Schedules", false);
            foreach (var sch in schedules)
            {
                if ((prio == null) || (sch.EpgChannelID == prio.EpgChannelID))
                {
                    var chan = myLastChannels.Find(ch => ch.EpgChannelID == sch.EpgChannelID);
                    if (chan != null)
                    {
                        chan.AddSchedule(sch);
                    }
                }
            }
            GetRecordings(prio);
        }

        /// <summary>
        /// Public entry points that forward to _ResyncChannel.
        /// </summary>
        public void ResyncChannel(AddinImpl.Listing.EpgListingKey key, bool High)
        {
            ResyncChannel(key.EpgChannelID, High);
        }
        public void ResyncChannel(string channelID, bool High)
        {
            _ResyncChannel(channelID, High);
        }
        /// <summary>
        /// Refreshes one channel by running the whole chain with a ProcessingPriority for that
        /// channel. This needs a known channel list; without one, a full channel listing is
        /// requested instead.
        /// </summary>
        void _ResyncChannel(string channelID, bool High)
        {
            if (myLastChannels != null)
            {
                // A cancelled timer is restarted here, because otherwise every Process stage would
                // return early.
                if (myProcessTimer == null)
                {
                    StartProcessing(High);
                }
                else if (High)
                {
                    // Raised only for this pass; Process(MediaItems) resets it after the channel
                    // is queued.
                    myProcessTimer.SetTempHighPriority();
                }

                Mobile.EpgSearcher request = new Mobile.EpgSearcher(new Mobile.ChannelIDList(channelID));
                // The priority travels with every following request and makes each stage work on
                // this channel only.
                request.Priority = new Mobile.ProcessingPriority(channelID);
                SearchEpg(request);
            }
            else
            {
                GetChannels(null); // Nothing to resync simply do channels listing
            }
        }

        /// <summary>
        /// Fourth stage: attaches each recording to the schedule that chan.FindSchedule finds for
        /// it and then requests the media object tree. Recordings with no channel id, no matching
        /// schedule, or a program not marked IsRecord are skipped.
        /// </summary>
        private void Process(Mobile.Recordings recordings, Mobile.ProcessingPriority prio)
        {
            if ((myLastChannels == null) || (myProcessTimer == null))
            {
                return;
            }
            Logger.LogInfo("Preparing Recordings", false);
            foreach (var rec in recordings)
            {
                if (!string.IsNullOrEmpty(rec.ChannelID))
                {
                    if ((prio == null) || (rec.ChannelID == prio.EpgChannelID))
                    {
                        var chan = myLastChannels.Find(ch => ch.EpgChannelID == rec.ChannelID);
                        // A recording with no program at all is still kept; only a program with
                        // IsRecord false excludes it.
                        if ((rec.Program == null) || (rec.Program.IsRecord))
                        {
                            if (chan != null)
                            {
                                var sch = chan.FindSchedule(rec);
                                if (sch != null)
                                {
                                    if (sch.Recordings == null)
                                    {
                                        sch.Recordings = new Mobile.Recordings();
                                    }
                                    sch.Recordings.Add(rec);
                                    // The recording is both added to the schedule's list and
                                    // linked through the channel, so both lookups see it.
                                    chan.AttachSchedule(rec, sch);
                                }
                            }
                        }
                    }
                }
            }
            GetMediaObjects(string.Empty, prio);
        }
        /// <summary>
        /// Final stage: attaches recorded items to channels, then queues each selected channel on
        /// the timer.
        /// </summary>
        private void Process(Mobile.MediaItems mediaItems, Mobile.ProcessingPriority prio)
        {
            if ((myLastChannels == null) || (myProcessTimer == null))
            {
                return;
            }
            if (mediaItems != null)
            {
                Logger.LogInfo("Preparing recorded objects", false);
                foreach (var item in mediaItems)
                {
                    Mobile.RecordedTv  rec = (Mobile.RecordedTv)item;
                    // Recorded items are matched by channel number and subnumber, not by EPG id.
                    // For example, number 5 with subnumber 0 only matches a channel with those
                    // exact values.
                    var chan = myLastChannels.Find(ch => ch.Number == rec.channel_number && ch.Subnumber == rec.channel_subnumber);
                    if (chan != null)
                    {
                        if ((prio == null) || (chan.EpgChannelID == prio.EpgChannelID))
                        {
                            if (chan.MediaItems == null)
                            {
                                chan.MediaItems = new Mobile.MediaItems();
                            }
                            chan.MediaItems.Add(rec);
                        }
                    }
                }
            }
            // This runs even when mediaItems is null, so channels are still handed to the timer
            // without recorded items.
            foreach (var chan in myLastChannels)
            {
                if ((prio == null) || (prio.EpgChannelID == chan.EpgChannelID))
                {
                    // With a null priority every known channel is queued; otherwise only the
                    // resynced one is queued.
                    myProcessTimer.Add(prio, new Processor.ProcessListingData(chan, true));
                }
            }
            myProcessTimer.ResetHighPriority();
        }
        #endregion

        #region Data processing
        public override void DataProcessing(DVBLinkResult result)
        {
            _DataProcessing(result);
        }
        /// <summary>
        /// Dispatches a reply by its data. A null or empty-string reply is read as the
        /// acknowledgement of an edit and handled by the type of the sent command. Other replies
        /// are routed by result type to the matching Process stage or schedule handling. Replies
        /// that match none of these are ignored.
        /// </summary>
        private void _DataProcessing(DVBLinkResult result)
        {
            // Without a root folder there is nothing to sync, so even edit acknowledgements are
            // dropped.
            if (myRootFolder == null)
            {
                return; // skip processing
            }
            if ((result.ResultData == null) || ((result.ResultData.GetType() == typeof(string)) && (string.IsNullOrEmpty(result.ResultData as string))))
            {    //remove schedule
                // A removal acknowledgement is handed straight to the timer, and the timer is
                // started first if it was cancelled.
                Mobile.ScheduleRemover schedrem = result.SourceParams.CommandParam as Mobile.ScheduleRemover;
                if (schedrem != null)
                {
                    if (myProcessTimer == null)
                    {
                        StartProcessing(false);
                    }
                    myProcessTimer.ProcessNow(schedrem);
                    return;
                }
                Mobile.RecordingRemover recrem = result.SourceParams.CommandParam as Mobile.RecordingRemover;
                if (recrem != null)
                {
                    if (myProcessTimer == null)
                    {
                        StartProcessing(false);
                    }
                    myProcessTimer.ProcessNow(recrem);
                    return;
                }
                Mobile.MediaObjectRemover mediaobjectRemover = result.SourceParams.CommandParam as Mobile.MediaObjectRemover;
                if (mediaobjectRemover != null)
                {
                    if (myProcessTimer == null)
                    {
                        StartProcessing(false);
                    }
                    myProcessTimer.ProcessNow(mediaobjectRemover);
                    return;
                }
                // An added schedule is read back from the server, filtered by this schedule, so
                // that its server-side id and data arrive through the Schedules branch below.
                Mobile.Schedule schedule = result.SourceParams.CommandParam as Mobile.Schedule;
                if (schedule != null)
                {
                    if (myProcessTimer == null)
                    {
                        StartProcessing(false);
                    }
                    GetSchedules(schedule);
                    return;
                }
                // An update is confirmed the same way, by reading back the updated schedule.
                Mobile.update_schedule us = result.SourceParams.CommandParam as Mobile.update_schedule;
                if (us != null)
                {
                    if (myProcessTimer == null)
                    {
                        StartProcessing(false);
                    }
                    GetSchedules(us.Schedule);
                    return;
                }
            }
            Mobile.Channels channels = result.ResultData as Mobile.Channels;
            if (channels != null)
            {
                Mobile.ChannelsRequest request = result.SourceParams.CommandParam as Mobile.ChannelsRequest;
                // A command without a ChannelsRequest counts as a full sync, so EPG is fetched.
                Process(channels, request == null ? false : request.ChannelsOnly);
                return;
            }
            Mobile.ChannelsIdWithPrograms channelsprogram = result.ResultData as Mobile.ChannelsIdWithPrograms;
            if (channelsprogram != null)
            {
                Mobile.EpgSearcher request = result.SourceParams.CommandParam as Mobile.EpgSearcher;
                Process(channelsprogram, request == null ? null : request.Priority);
                return;
            }
            Mobile.Schedules schedules = result.ResultData as Mobile.Schedules;
            if (schedules != null)
            {
                Mobile.SchedulesRequest request = result.SourceParams.CommandParam as Mobile.SchedulesRequest;
                // A filtered read answers an add or update. Other schedule reads continue the
                // normal chain.
                if ((request != null) && (request.Filter != null))
                {
                    // A newly added series has no id yet. If the server's copy, found by the
                    // UserParam guid, differs in recording parameters, for example because the
                    // server merged it into an existing series, the filter takes the server id and
                    // is sent as an update. The update's acknowledgement then reads it back again.
                    if ((string.IsNullOrEmpty(request.Filter.ScheduleID)) && (request.Filter.IsRepeat() == true))
                    {
                        var fnd = schedules.Find(s => s.UserParam == request.Filter.UserParam);
                        if ((fnd != null) && (fnd.EqualRecordingParams(request.Filter) == false))
                        {
                            request.Filter.ScheduleID = fnd.ScheduleID;
                            UpdateSchedule(new Mobile.update_schedule(request.Filter));
                            return;
                        }
                    }
                    // Every server schedule carrying this request's guid is passed to the timer at
                    // once.
                    foreach (Mobile.Schedule sch in schedules)
                    {
                        if (sch.UserParam == request.Filter.UserParam)
                        {
                            if (myProcessTimer == null)
                            {
                                StartProcessing(false);
                            }
                            myProcessTimer.ProcessNow(sch);
                        }
                    }
                    // The channel's EPG is reloaded so that listings reflect the new schedule.
                    ResyncChannel(request.Filter.EpgChannelID, false); // update epg listing with contained corrections
                }
                else
                {
                    Process(schedules, request == null ? null : request.Priority);
                }
                return;
            }
            Mobile.Recordings recordings = result.ResultData as Mobile.Recordings;
            if (recordings != null)
            {
                Mobile.RecordingsRequest request = result.SourceParams.CommandParam as Mobile.RecordingsRequest;
                Process(recordings, request == null ? null : request.Priority);
                return;
            }
            Mobile.MediaObject mediaObjects = result.ResultData as Mobile.MediaObject;
            if (mediaObjects != null)
            {
                Mobile.MediaObjectRequester request = result.SourceParams.CommandParam as Mobile.MediaObjectRequester;
                // Containers are walked by requesting each one's children with the same priority.
                // A container whose parent_id was already seen is skipped, and only the item lists
                // reach Process(MediaItems).
                if (mediaObjects.Containers != null && mediaObjects.Containers.Count > 0)
                { // request children
                    List<string> containerids = new List<string>();
                    foreach (Mobile.MediaContainer  container in mediaObjects.Containers)
                    {
                        if (containerids.Contains(container.parent_id) == false)
                        {
                            containerids.Add(container.parent_id);
                            GetMediaObjects(container.object_id, request == null ? null : request.Priority);
                        }
                    }
                }
                else
                {
                    Process(mediaObjects.Items, request == null ? null : request.Priority);
                }
                return;
            }
        }
        #endregion
    }
}
