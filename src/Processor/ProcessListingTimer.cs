/*
 * Turns queued guide and media data into Outlook appointment items, one calendar folder per
 * channel, and mirrors schedule and recording changes onto those items. StartProcessing creates a
 * shared work queue and hooks the timer tick. Each tick takes one channel's work from the queue
 * and writes a small batch of items. Add feeds that queue, and callers can move a channel's work
 * to the front of it. ProcessNow applies add and remove commands directly, outside the timer, and
 * reuses the queue's folder for a channel when the queue returns one. Every access to the queue is
 * made under a lock on the queue object, and StopProcessing disposes the queue and sets it to
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using AddinImpl.Listing;
using AddinImpl.MAPI;
using AddinImpl.Provider;

namespace AddinImpl.Processor
{
    /// <summary>
    /// A dispatcher timer that owns the work queue; because it derives from DispatcherTimer, its
    /// ticks run on the dispatcher thread that created it.
    /// </summary>
    public class ProcessListingTimer : DispatcherTimer, IDisposable
    {
        /// <summary>
        /// Base number of work items each tick writes; ProcessData runs this count plus one, plus
        /// any extra items.
        /// </summary>
        private int NrOfItemsPerEvent { get; set; }        
        private String FullFileName { get; set; }
        /// <summary>
        /// Shared work queue; null until StartProcessing and again after StopProcessing, so every
        /// user checks for null before locking it.
        /// </summary>
        private ProcessListingDataList ProcessList;
        private DVBLinkEpgProvider myParent;
        /// <summary>
        /// Copied onto every data object as it is added, which lets ProcessData give that channel a
        /// larger batch.
        /// </summary>
        private bool HighPriority { get; set; }
        /// <summary>
        /// Set once an empty queue has been reported and the last-sync time saved, so later empty
        /// ticks skip that step.
        /// </summary>
        private bool SyncFinished { get; set; }
        /// <summary>
        /// Builds and strips the category strings written to calendar items.
        /// </summary>
        private EPGProgramTypeList EpgTypeList = new EPGProgramTypeList();

        /// <summary>
        /// The base constructor's ApplicationIdle priority means ticks are dispatched only when the
        /// dispatcher has no more urgent work.
        /// </summary>
        public ProcessListingTimer(DVBLinkEpgProvider parent, int interval = 500, int nrOfItemsPerEvent = 1)
            : base(DispatcherPriority.ApplicationIdle)
        {
            myParent = parent;
            // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so the
            // default of 500 gives a tick every half second.
            base.Interval = new TimeSpan(0,0,0,0,interval);
            NrOfItemsPerEvent = nrOfItemsPerEvent;
            HighPriority = false;
            SyncFinished = false;
        }

        /// <summary>
        /// Finalization runs the same shutdown as Dispose.
        /// </summary>
        ~ProcessListingTimer()
        {
            Dispose();
        }

        /// <summary>
        /// Stops the timer, unhooks the tick handler and disposes whatever is still queued.
        /// </summary>
        public virtual void Dispose()
        {
            StopProcessing();
        }

        /// <summary>
        /// Affects only data added afterwards, because the flag is copied onto each item when _Add
        /// runs.
        /// </summary>
        public void ResetHighPriority() { HighPriority = false; }
        public void SetTempHighPriority() { HighPriority = true; }

        public void Add(DVBLink.Mobile.ProcessingPriority prio, ProcessListingData data)
        {
            _Add(prio, data);
        }

        /// <summary>
        /// When the queue is null (before StartProcessing or after StopProcessing), the data is
        /// dropped without being queued.
        /// </summary>
        private void _Add(DVBLink.Mobile.ProcessingPriority prio, ProcessListingData data)
        {

            data.HighPriority = HighPriority;
            if (ProcessList != null)
            {
                lock (ProcessList)
                {
                    // The front-of-queue path applies only when a priority request is given, the
                    // queue is not empty, and the request names the same channel as the new data;
                    // every other case appends to the end.
                    if (prio != null && ProcessList.Count > 0 && data.EpgChannel.EpgChannelID == prio.EpgChannelID)
                    {
                        // Walks backwards so that disposing an element does not shift the indexes
                        // still to be visited. Older entries for the same channel are discarded so
                        // that only the new data remains for it.
                        for (int ii = ProcessList.Count - 1; ii >= 0; ii--)
                        {
                            if (ProcessList[ii].EpgChannel != null && ProcessList[ii].EpgChannel.EpgChannelID == data.EpgChannel.EpgChannelID)
                                ProcessList.DisposeElement(ii);
                        }
                        // After the removals the new data goes first. For example, if the queue
                        // holds A, B and A and new data for channel A arrives with a priority for
                        // A, the queue becomes newA, B.
                        if (ProcessList.Count > 0)
                            ProcessList.Insert(0, data);
                        else
                            ProcessList.Add(data);
                    }
                    else
                        ProcessList.Add(data);
                }
            }
        }

        /// <summary>
        /// A restart first stops the previous run and disposes its queue, so no old work or second
        /// tick handler is left behind.
        /// </summary>
        public void StartProcessing(bool highPrio)
        {
            if (ProcessList != null)
                StopProcessing();
            HighPriority = highPrio;
            ProcessList = new ProcessListingDataList();
            // StopProcessing removes a new delegate instance; this still unhooks the handler
            // because delegates compare equal by target and method.
            Tick += new EventHandler(ProcessListingTimer_Timer);
            Start();
        }

        /// <summary>
        /// Safe to call when the timer was never started: removing a handler that is not attached
        /// does nothing, and the queue disposal is skipped when the queue is null.
        /// </summary>
        public void StopProcessing()
        {
            Stop();
            Tick -= new EventHandler(ProcessListingTimer_Timer);
            if (ProcessList != null)
            {
                lock (ProcessList)
                {
                    ProcessList.DisposeAll();
                    ProcessList = null;
                }
            }
        }

        /// <summary>
        /// Applies one schedule directly, outside the timer batch, so the calendar shows it at
        /// once.
        /// </summary>
        public void ProcessAdd(DVBLink.Mobile.Schedule sched)
        {
            _ProcessAdd(sched);
        }

        /// <summary>
        /// The schedule is first recorded in the queue, which may return the calendar folder it
        /// already holds for the channel. Without one, the folder is taken from the provider by the
        /// schedule's channel ID.
        /// </summary>
        private void _ProcessAdd(DVBLink.Mobile.Schedule sched)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder parent = null;
            if (ProcessList != null)
                lock (ProcessList)
                {
                    parent = ProcessList.Add(sched);
                }
            MAPI.MAPIFolderWrapper folder = null;
            try
            {
                if (parent == null)
                    folder = myParent.GetFolderFor(sched.EpgChannelID);
                else
                    folder = new MAPI.MAPIFolderWrapper(parent);
                
                if (folder != null)
                {
                    // A Program is filled from the schedule so that its ID can key the calendar
                    // item, together with the channel ID. GetCreateItem finds an existing item
                    // with those property values or creates a new one.
                    DVBLink.Mobile.Program prog = new DVBLink.Mobile.Program();
                    sched.Fill(prog);
                    List<UserDefinedFieldValue> userPropList = new List<UserDefinedFieldValue>();
                    userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourProgIduserProp, prog.ID));
                    userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourChannelIduserProp, sched.EpgChannelID));
                    using (var calItem = CalenderItemWrapper.Wrap(folder.GetCreateItem(userPropList, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem)))
                    {
                        if (calItem != null)
                        {
                            // A manual schedule has no guide entry to attach to, so its item is
                            // written in full from the program data. A guide-based item only gets
                            // its recording categories and schedule properties updated.
                            if (sched.IsManual())
                            {
                                Logger.LogInfo("Adding manual schedule:" + prog.Title);
                                ProcessProgram(null,prog, calItem, userPropList);
                            }
                            else
                            {
                                Logger.LogInfo("Adding schedule:" + calItem.CalenderItem.Subject);
                                string categories = EpgTypeList.AddRecordingCategories(calItem.CalenderItem.Categories, sched);
                                // Categories are assigned only when the string changed, which
                                // avoids a needless property write on the item.
                                if (categories != calItem.CalenderItem.Categories)
                                    calItem.CalenderItem.Categories = categories;

                                FillSchedule(calItem, sched);
                            }
                            calItem.Save();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "Add schedule");
            }
            finally
            {
                // A folder that came from the queue is detached rather than disposed, leaving the
                // queue's folder object to its owner. A folder fetched from the provider is
                // disposed here. The same pattern ends every ProcessRemove overload.
                if (folder != null)
                {
                    if (parent != null)
                        folder.DetachNoDispose();
                    else
                        folder.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Deletes every calendar item whose media properties match the object ID. An empty ID
        /// returns at once, before the queue is touched.
        /// </summary>
        private void ProcessRemove(DVBLink.Mobile.MediaObjectRemover mediaRemover)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder parent = null;
            
            if (String.IsNullOrEmpty(mediaRemover.object_id))
                return;
            
            if (ProcessList != null)
                lock (ProcessList)
                {
                    parent = ProcessList.Remove(mediaRemover);
                }
            MAPI.MAPIFolderWrapper folder = null;
            try
            {
                if (parent == null)
                    folder = myParent.GetFolderFor(mediaRemover.ChannelID);
                else
                    folder = new MAPI.MAPIFolderWrapper(parent);
                
                if (folder != null)
                {
                    using (var items = folder.FindItems(UDFList.GetMediaSearchList(mediaRemover.object_id), Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem))
                    {
                        if (ItemsWrapper.IsValid(items))
                        {
                            // Outlook item collections are 1-based, and the loop counts down from
                            // Count to 1 so that deleting an item does not renumber the items
                            // still to be visited.
                            for (int ii = items.Items.Count; ii > 0; ii--)
                            {
                                using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(items.Items[ii]))
                                {
                                    if (calItem != null)
                                    {
                                        Logger.LogInfo("Removing media item:" + calItem.CalenderItem.Subject);
                                        calItem.CalenderItem.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e,MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (folder != null)
                {
                    if (parent != null)
                        folder.DetachNoDispose();
                    else
                        folder.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the recording out of the remover's schedule first. The returned ID is used,
        /// together with the schedule ID, to find the affected calendar items.
        /// </summary>
        private void ProcessRemove(DVBLink.Mobile.RecordingRemover recRemover)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder parent = null;

            if (recRemover.Schedule == null)
                return;

            string fullRecId = recRemover.Schedule.RemoveRecording(recRemover.RecordingID);

            if (ProcessList != null)
                lock (ProcessList)
                {
                    parent = ProcessList.Remove(recRemover);
                }
            MAPI.MAPIFolderWrapper folder = null;
            try
            {
                if (parent == null)
                    folder = myParent.GetFolderFor(recRemover.Schedule.EpgChannelID);
                else
                    folder = new MAPI.MAPIFolderWrapper(parent);
              
                if (folder != null)
                {
                    using (var items = folder.FindItems(UDFList.GetSearchList(recRemover.Schedule.ScheduleID,fullRecId), Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem))
                    {
                        if (ItemsWrapper.IsValid(items))
                        {
                            for (int ii = items.Items.Count; ii > 0; ii--)
                            {
                                using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(items.Items[ii]))
                                {
                                    if (calItem != null)
                                    {
                                        // realRec is true only for an item whose stored key
                                        // carries this exact recording ID. The other matched items
                                        // hold the schedule but a different recording.
                                        EpgListingKey key = calItem.GetListingKey();
                                        DVBLink.Mobile.Schedule realSchedule = null;
                                        bool realRec = false;
                                        if (key != null)
                                        {
                                            realRec = key.HasRecordingID && key.RecordingID == recRemover.RecordingID;
                                            // For a manual schedule, the item of the removed
                                            // recording itself is deleted outright. Any other item
                                            // drops the recording from the schedule stored on that
                                            // item and is then refilled from that schedule.
                                            if (recRemover.Schedule.IsManual())
                                            {
                                                if (realRec)
                                                {
                                                    Logger.LogInfo("Delete manual recording:" + calItem.CalenderItem.Subject);
                                                    calItem.CalenderItem.Delete();
                                                    continue;
                                                }
                                                else
                                                {
                                                    realSchedule = key.ItemSchedule;
                                                    if (realSchedule != null)
                                                        realSchedule.RemoveRecording(recRemover.RecordingID);
                                                }
                                            }
                                        }
                                        Logger.LogInfo("Removing recording:" + calItem.CalenderItem.Subject);
                                        // Only the item that carried this recording loses its
                                        // recording categories. The other matched items keep their
                                        // categories and only have their schedule data rewritten.
                                        if (realRec)
                                        {
                                            string categories = EpgTypeList.RemoveRecordingCategories(calItem.CalenderItem.Categories);
                                            if (categories != calItem.CalenderItem.Categories)
                                                calItem.CalenderItem.Categories = categories;

                                        }
                                        // The item's own schedule, when one was read above, takes
                                        // precedence over the remover's copy so that the item's
                                        // other recordings are kept.
                                        FillSchedule(calItem, realSchedule == null ? recRemover.Schedule : realSchedule);
                                        calItem.Save();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "Remove schedule");
            }
            finally
            {
                if (folder != null)
                {
                    if (parent != null)
                        folder.DetachNoDispose();
                    else
                        folder.Dispose();
                }
            }
        }

        /// <summary>
        /// Handles a cancelled schedule. Items that exist only because of a manual schedule are
        /// deleted. Guide items stay, but lose their recording categories and all stored schedule
        /// properties.
        /// </summary>
        private void ProcessRemove(DVBLink.Mobile.ScheduleRemover schedRemover)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder parent = null;

            if (ProcessList != null)
                lock (ProcessList)
                {
                    parent = ProcessList.Remove(schedRemover);
                }
            MAPI.MAPIFolderWrapper folder = null;
            try
            {
                if (parent == null)
                    folder = myParent.GetFolderFor(schedRemover.ChannelID);
                else
                    folder = new MAPI.MAPIFolderWrapper(parent);
                
                if (folder != null)
                {
                    using (var items = folder.FindItems(UDFList.GetSearchList(schedRemover.ScheduleID, null), Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem))
                    {
                        if (ItemsWrapper.IsValid(items))
                        {
                            for (int ii = items.Items.Count; ii > 0; ii--)
                            {
                                using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(items.Items[ii]))
                                {
                                    if (calItem != null)
                                    {
                                        var key = calItem.GetListingKey();
                                        if (key != null && key.ItemSchedule != null && key.ItemSchedule.IsManual())
                                        {
                                            Logger.LogInfo("Deleting manual schedule:" + calItem.CalenderItem.Subject);
                                            calItem.CalenderItem.Delete();
                                        }
                                        else
                                        {
                                            Logger.LogInfo("Removing schedule:" + calItem.CalenderItem.Subject);
                                            string categories = EpgTypeList.RemoveRecordingCategories(calItem.CalenderItem.Categories);
                                            if (categories != calItem.CalenderItem.Categories)
                                                calItem.CalenderItem.Categories = categories;

                                            // Passing null writes empty schedule, schedule ID and
                                            // recording properties, which detaches the item from
                                            // the schedule.
                                            FillSchedule(calItem, null);
                                            calItem.Save();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e,MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (folder != null)
                {
                    if (parent != null)
                        folder.DetachNoDispose();
                    else
                        folder.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs one command synchronously and brackets it with log lines.
        /// </summary>
        public void ProcessNow(object command)
        {
            Logger.LogInfo("Start direct processing");
            _ProcessNow(command);
            Logger.LogInfo("End direct processing");
        }

        /// <summary>
        /// Dispatches on the command's runtime type, testing the three remover types before
        /// Schedule. A command of any other type, or null, is ignored.
        /// </summary>
        private void _ProcessNow(object command)
        {
            DVBLink.Mobile.ScheduleRemover schedRemover = command as DVBLink.Mobile.ScheduleRemover;
            if (schedRemover != null)
            {
                Logger.LogInfo("Removing schedule:" + schedRemover.ScheduleID);
                ProcessRemove(schedRemover);
                return;
            }
            DVBLink.Mobile.RecordingRemover recRemover = command as DVBLink.Mobile.RecordingRemover;
            if (recRemover != null)
            {
                Logger.LogInfo("Removing recording:" + recRemover.RecordingID);
                ProcessRemove(recRemover);
                return;
            }
            DVBLink.Mobile.MediaObjectRemover mediaRemover = command as DVBLink.Mobile.MediaObjectRemover;
            if (mediaRemover != null)
            {
                Logger.LogInfo("Removing media:" + mediaRemover.object_id);
                ProcessRemove(mediaRemover);
                return;
            }
            DVBLink.Mobile.Schedule sched = command as DVBLink.Mobile.Schedule;
            if (sched != null)
            {
                Logger.LogInfo("Adding schedule:" + sched.ScheduleID);
                ProcessAdd(sched);
                return;
            }
        }

        /// <summary>
        /// Reconciles the folder with the server's current state. Media items whose object ID is
        /// missing from the cleaner's list are deleted. Schedule items whose schedule ID is missing
        /// from its manual-schedule list are deleted.
        /// </summary>
        private void ProcessCleaning(CleaningObject cleaner, ProcessListingData data)
        {
            using (var items = data.EpgFolder.FindItems(cleaner.MediaSearch, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem))
            {
                if (ItemsWrapper.IsValid(items))
                {
                    for (int ii = items.Items.Count; ii > 0; ii--)
                    {
                        using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(items.Items[ii]))
                        {
                            if (calItem != null)
                            {
                                var key = calItem.GetListingKey();
                                // Items without a media object ID are left alone, so only media
                                // entries can be removed by the first search.
                                if (key != null && key.HasMediaObjectID)
                                {
                                    if (!cleaner.ExistingMediaItems.Contains(key.MediaObjectID))
                                    {
                                        Logger.LogInfo("Removing media item:" + calItem.CalenderItem.Subject);
                                        calItem.CalenderItem.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            using (var items = data.EpgFolder.FindItems(cleaner.SchedulesSearch, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem))
            {
                if (ItemsWrapper.IsValid(items))
                {
                    for (int ii = items.Items.Count; ii > 0; ii--)
                    {
                        using (CalenderItemWrapper calItem = CalenderItemWrapper.Wrap(items.Items[ii]))
                        {
                            if (calItem != null)
                            {
                                var key = calItem.GetListingKey();
                                if (key != null)
                                {
                                    // Items whose stored key has no schedule are skipped.
                                    if (key.ItemSchedule != null && !cleaner.ExistingManualSchedules.Contains(key.ItemSchedule.ScheduleID))
                                    {
                                        Logger.LogInfo("Removing Manual schedule:" + calItem.CalenderItem.Subject);
                                        calItem.CalenderItem.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one batch of items for a channel. The loop bound is inclusive, so it runs
        /// NrOfItemsPerEvent + nrExtraItems + 1 times: with the default of 1 that is 2 items, and
        /// with high priority 52.
        /// </summary>
        private void ProcessData(ProcessListingData data)
        {
            int nrExtraItems = 0;

            if (data.HighPriority)
                nrExtraItems = 50;

            // The bound is re-read on every pass. When nrExtraItems grows from 0 to 1 during the
            // loop, the batch gets one more pass, for example 3 instead of 2.
            for (int ii = 0; ii <= NrOfItemsPerEvent + nrExtraItems; ii++)
            {
                UDFList userPropList;
                object obj = data.GetNextWork(out userPropList);
                // A null work item only uses up a pass. The loop keeps going until its count runs
                // out, rather than stopping early.
                if (obj != null)
                {
                    var cleaner = obj as CleaningObject;
                    if (cleaner != null)
                    {
                        try
                        {
                            // A failed cleaning pass is logged and skipped, so it does not abort
                            // the rest of the batch.
                            ProcessCleaning(cleaner, data);
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e, MethodBase.GetCurrentMethod().Name);
                        }
                        continue;
                    }

                    DVBLink.Mobile.Program prg = obj as DVBLink.Mobile.Program;
                    DVBLink.Mobile.RecordedTv media = null;
                    if (prg != null)
                    {
                        // Programs without a title, or with a StartTime below 1000, are skipped
                        // without writing an item.
                        if (String.IsNullOrEmpty(prg.Title) || prg.StartTime < 1000)
                            continue;

                        // The first scheduled program in a normal-priority batch adds one pass, as
                        // traced above. High-priority batches are left unchanged, since their
                        // extra count is already non-zero.
                        if (nrExtraItems == 0 && prg.ProgramSchedule != null)
                            nrExtraItems++;
                    }
                    else
                    {
                        media = obj as DVBLink.Mobile.RecordedTv;
                        // Work that is neither a program nor recorded TV with a titled VideoInfo
                        // is skipped.
                        if (media == null || media.VideoInfo == null || String.IsNullOrEmpty(media.VideoInfo.Title))
                            continue;
                    }
                    // userPropList, filled by GetNextWork, holds the identifying property values.
                    // They find the existing item or become the properties of a new one.
                    using (var calItem = CalenderItemWrapper.Wrap(data.EpgFolder.GetCreateItem(userPropList, Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem)))
                    {
                        if (calItem != null)
                        {
                            if (prg != null)
                            {
                                ProcessProgram(data.EpgChannel, prg, calItem, userPropList);
                            }
                            else
                            {
                                ProcessProgram(data.EpgChannel, media, calItem, userPropList);
                            }

                            calItem.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recorded media: when a stream URL exists, the item gets the stream as an attachment,
        /// plus the thumbnail when one is set. Media categories and media properties are then
        /// written on top of the common fields.
        /// </summary>
        private void ProcessProgram(DVBLink.Mobile.Channel chnl, DVBLink.Mobile.MediaItem mediaInfo, CalenderItemWrapper calItem, List<UserDefinedFieldValue> userPropList)
        {
            MediaItemStreams stm = null;
            if (!string.IsNullOrEmpty(mediaInfo.StreamUrl))
            {
                // The thumbnail attachment is null when the media has no thumbnail, so only the
                // stream is attached.
                stm = new MediaItemStreams(
                        string.IsNullOrEmpty(mediaInfo.thumbnail) ? null : new StreamAttachment(mediaInfo.thumbnail, ProcessListingData.ourThumb),
                        new StreamAttachment(mediaInfo.StreamUrl, mediaInfo.VideoInfo.Title));
            }

            ProcessProgram(chnl, mediaInfo.VideoInfo, calItem, userPropList, stm);
            string categories = EpgTypeList.CreateCategories(mediaInfo);
            if (categories != calItem.CalenderItem.Categories)
                calItem.CalenderItem.Categories = categories;
            FillMedia(calItem, mediaInfo);
        }

        /// <summary>
        /// Guide program: common fields are written with no attachments. Categories come from the
        /// program, and the program's schedule is stored on the item, or cleared when it is null.
        /// </summary>
        private void ProcessProgram(DVBLink.Mobile.Channel chnl, DVBLink.Mobile.Program prg, CalenderItemWrapper calItem, List<UserDefinedFieldValue> userPropList)
        {
            ProcessProgram(chnl, prg, calItem, userPropList, null);
            string categories = EpgTypeList.CreateCategories(prg);
            if (categories != calItem.CalenderItem.Categories)
                calItem.CalenderItem.Categories = categories;
            FillSchedule(calItem, prg.ProgramSchedule);
        }

        /// <summary>
        /// Writes the fields shared by programs and media. Each field is assigned only when it
        /// differs from the stored value. The channel is null for direct schedule updates, and then
        /// the location is left unchanged.
        /// </summary>
        private void ProcessProgram(DVBLink.Mobile.Channel chnl, DVBLink.Mobile.VideoInfo prg, CalenderItemWrapper calItem, List<UserDefinedFieldValue> userPropList, MediaItemStreams stm = null)
        {
            if (chnl != null)
            {
                Logger.LogInfo("Processing " + chnl.Name + ":" + prg.Title);
                if (calItem.CalenderItem.Location != chnl.Name)
                    calItem.CalenderItem.Location = chnl.Name;
            }
            else
            {
                Logger.LogInfo("Updating :" + prg.Title);
            }
            // A "[R]" prefix marks items that carry a stream attachment, so a media item with no
            // stream URL keeps its plain title.
            var title = stm == null ? prg.Title : "[R]" + prg.Title;
            if (calItem.CalenderItem.Subject != title)
                calItem.CalenderItem.Subject = title;

            DateTime startTime = ProcessListingData.ToUTC(prg.StartTime);
            if (calItem.CalenderItem.StartUTC != startTime)
                calItem.CalenderItem.StartUTC = startTime;

            // Divides the duration by 60 to get the minutes that the Outlook Duration property
            // holds. The division is whole-number, so 5430 becomes 90.
            int nrMinDuration = prg.Duration / 60;
            if (calItem.CalenderItem.Duration != nrMinDuration)
                calItem.CalenderItem.Duration = nrMinDuration;

            // An empty EntryID means the item has not been saved yet. Only new items get free busy
            // status, no reminder and the identifying properties; these values on existing items
            // are left as they are.
            if (string.IsNullOrEmpty(calItem.CalenderItem.EntryID))
            {
                calItem.CalenderItem.BusyStatus = Microsoft.Office.Interop.Outlook.OlBusyStatus.olFree;
                calItem.CalenderItem.ReminderSet = false;
                calItem.SetUserDefinedProperties(userPropList, true);
            }

            SetBody(calItem, prg, stm);
        }

        private void SetBody(CalenderItemWrapper calItem, DVBLink.Mobile.VideoInfo prg, MediaItemStreams stm = null)
        {
            calItem.AddUpdateBodyAndAttachment(GetBody(prg), stm);
        }

        /// <summary>
        /// Builds the plain-text description: the short description, then the people lines, a blank
        /// line, the numeric and language lines, a search link built from the title when directors
        /// are known, and finally the keywords.
        /// </summary>
        private string GetBody(DVBLink.Mobile.VideoInfo prg)
        {
            string body = prg.ShortDesc;

            // FormatPeople returns null or empty for a missing value, and concatenating that adds
            // nothing, so absent fields leave no blank lines.
            body += FormatPeople("Actors:", prg.Actors);
            body += FormatPeople("Directors:", prg.Directors);
            body += FormatPeople("Producers:", prg.Producers);
            body += FormatPeople("Writers:", prg.Writers);
            body += FormatPeople("Guests:", prg.Guests);
           
            body += System.Environment.NewLine;
            body += FormatInfo("Year:", prg.Year);
            body += FormatInfo("Season:", prg.SeasonNum);
            body += FormatInfo("Episode:", prg.EpisodeNum);
            body += FormatInfo("Language:", prg.Language, " ");
            
            if (!String.IsNullOrEmpty(prg.Directors))
                body += String.Format(Environment.NewLine + "IMDB: http://www.imdb.com/find?q={0}&s=all", prg.Title.Replace(" ", "+"));

            body += FormatInfo("Keywords:", prg.Keywords, " ");

            return body;
        }

        /// <summary>
        /// Turns slash-separated names into a comma list under a heading on its own line. For
        /// example, "A/B" becomes a newline, the heading line, another newline and then "A, B".
        /// </summary>
        private string FormatPeople(string title, string people)
        {
            if (string.IsNullOrEmpty(people))
                return people;
            return FormatInfo(System.Environment.NewLine + title, people.Replace("/", ", "), null);
        }

        /// <summary>
        /// Puts a newline before the title, then a separator and the value. The separator defaults
        /// to a newline, so the value sits on its own line; with " " it stays on the title's line,
        /// as in "Language: en".
        /// </summary>
        private string FormatInfo(string title, string info, string titleSep = null)
        {
            if (string.IsNullOrEmpty(info))
                return info;
            if (titleSep == null)
                titleSep = System.Environment.NewLine;

            return System.Environment.NewLine + title + titleSep + info;
        }

        /// <summary>
        /// Values below 1 count as unknown and produce nothing. For example, Season 0 adds no text,
        /// while 3 adds "Season: 3" on a new line.
        /// </summary>
        private string FormatInfo(string title, int info)
        {
            if (info < 1)
                return string.Empty;

            return System.Environment.NewLine + title + " " + info.ToString();
        }

        /// <summary>
        /// Stores the schedule, its ID and its recordings as item properties, with recordings
        /// written as an empty string when the list is null. The manual-schedule marker is added
        /// only for manual schedules. A null schedule writes empty values for the first three
        /// properties.
        /// </summary>
        private void FillSchedule(CalenderItemWrapper calItem, DVBLink.Mobile.Schedule sch)
        {
            List<UserDefinedFieldValue> userPropList = new List<UserDefinedFieldValue>();

            if (sch != null)
            {
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleuserProp, DVBLink.Mobile.DataProvider.Serialize(sch)));
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleIduserProp, sch.ScheduleID));
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourRecordinguserProp, sch.Recordings != null ? DVBLink.Mobile.DataProvider.Serialize(sch.Recordings) : ""));
                if (sch.IsManual())
                    userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleType, ProcessListingData.ourManualSchedule));
            }
            else
            {
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleuserProp, ""));
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourScheduleIduserProp, ""));
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourRecordinguserProp, ""));
            }
            calItem.SetUserDefinedProperties(userPropList, sch != null);
        }

        /// <summary>
        /// Stores the media item's data under the media property, or an empty string when the media
        /// item is null.
        /// </summary>
        private void FillMedia(CalenderItemWrapper calItem, DVBLink.Mobile.MediaItem media)
        {
            List<UserDefinedFieldValue> userPropList = new List<UserDefinedFieldValue>();
            if (media != null)
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourMediaInfo, media.GetUDFXML()));
            else
                userPropList.Add(new UserDefinedFieldValue(ProcessListingData.ourMediaInfo, ""));
            calItem.SetUserDefinedProperties(userPropList, media != null);
        }

        /// <summary>
        /// False when there is no queue or the timer is stopped; otherwise true while the queue
        /// still holds entries.
        /// </summary>
        public bool IsBusy()
        {
            if (ProcessList == null || !IsEnabled)
                return false;

            lock (ProcessList)
            {
                return ProcessList.Count > 0;
            }
        }
        
        /// <summary>
        /// Each tick takes the next channel's work under the lock and processes it after the lock
        /// is released, so the queue is held only while work is chosen.
        /// </summary>
        private void ProcessListingTimer_Timer(object sender, EventArgs args)
        {
            if (ProcessList == null)
                return;

            ProcessListingData data = null;
            try
            {
                lock (ProcessList)
                {
                    data = ProcessList.GetNextWork(myParent);
                    if (data == null)
                    {
                        // The end of a sync is logged and the last-sync time is saved only once.
                        // Later empty ticks return without doing anything until work appears
                        // again.
                        if (!SyncFinished)
                        {
                            Logger.LogInfo("Processing finished");
                            SyncFinished = true;
                            DVBLink_for_Outlook.Properties.Settings.Default.LastSync = DateTime.UtcNow;
                            DVBLink_for_Outlook.Properties.Settings.Default.Save();
                        }
                        return;
                    }
                }
                // Work that arrives after a finished sync clears the flag, so the next time the
                // queue runs empty the finish is recorded again.
                if (SyncFinished)
                {
                    Logger.LogInfo("Processing EPG re-start");
                    SyncFinished = false;
                }

                ProcessData(data);
            }
            catch (Exception e)
            {
                lock (ProcessList)
                {
                    // The failing channel is cleared on its data, if the next work item was taken.
                    // If the root folder is no longer valid, the whole sync is cancelled instead
                    // of failing again on each tick.
                    Logger.Log(e, "(Epg:" + (data == null ? string.Empty : data.EpgChannel.Name) + ")");
                    if (data != null)
                        data.EpgChannel = null;
                    if (!myParent.IsRootFolderValid())
                        myParent.Cancel();
                    return;
                }
            }
        }
    }
}
