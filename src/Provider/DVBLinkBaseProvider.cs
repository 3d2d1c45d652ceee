/*
 * Starts DVBLink server requests in the background and hands their results back on the main
 * thread. Each public request method logs, builds a DVBLinkParams from the command, the request
 * object and this provider's base parameters, and starts a DVBLinkThread with a 45-second server
 * wait. It passes this object, a Synchronizer, to the thread, so HasResult is posted to the main
 * context. On HasResult the thread's queued results are drained, and each goes to the external
 * IDataProvider if one was given, or else to the overridable DataProcessing and ErrorProcessing.
 * Threads stay in myThreads until they have finished with no queued data; then the result handler
 * or a one-second timer removes and disposes them.
 */
using System;
using AddinImpl.Background;
using DVBLink.Mobile;
using System.Collections.Generic;

namespace AddinImpl.Provider
{
    /// <summary>
    /// Main Base Class for asyncronous call to DVBLink Server
    /// </summary>
    /// 
    public abstract class DVBLinkBaseProvider : Synchronizer, IDisposable
    {
        /// <summary>
        /// Without params a DVBLinkParams(false) is used; the Synchronizer base constructor takes
        /// the current thread as the main thread, so the provider needs to be built on the UI
        /// thread.
        /// </summary>
        public DVBLinkBaseProvider(DVBLinkParams dvbParams = null, IDataProvider handler = null)
        {
            DVBLinkParams = dvbParams == null ? new DVBLinkParams(false) : dvbParams;
            myExternHandler = handler;
        }
        public static bool CanConnect(string server = null, UInt16 port = 0)
        {
            DVBLinkParams prm = new DVBLinkParams(true);
            // A null server lets the stored settings decide; an explicit server is checked with
            // the given port, so CanConnect("host") returns false because port defaults to 0.
            return !string.IsNullOrEmpty(server == null ? prm.Server : server) && ((server == null ? prm.Port : port) != 0);
        }

        public virtual bool IsBusy()
        {
            if (myThreads != null)
            {
                lock (myThreads)
                {
                    // Finished threads still count as busy until they are cleaned, which can take
                    // up to a second after they end.
                    return (myThreads.Count > 0);
                }
            }
            return false;
        }
        ~DVBLinkBaseProvider()
        {
            Dispose();
        }
        public virtual void Dispose()
        {
            // Once disposed, the finalizers need not cancel and dispose again.
            GC.SuppressFinalize(this);
            // Any exception from stopping the timer or cancelling is swallowed, so Dispose does
            // not throw.
            try
            {
                if (myCleaningTimer != null)
                {
                    myCleaningTimer.Stop();
                    myCleaningTimer.Tick -= TimerProcess_Results;
                    myCleaningTimer = null;
                }
                myExternHandler = null;
                Cancel();
            }
            catch
            {
            }
        }
        public virtual void Cancel()
        {
            lock (myThreads)
            {
                // Each thread is unhooked and disposed, which cancels its provider request;
                // results not yet drained are dropped with it.
                foreach (DVBLinkThread th in myThreads)
                {
                    CleanThread(th);
                }
                myThreads.Clear();
            }
        }
        private void CleanThread(DVBLinkThread th)
        {
            // Unsubscribing first keeps a late notification from reaching this provider.
            th.HasResult -= Process_ResultsFromThread;
            th.Dispose();
        }
        private void CleanDeadThread()
        {
            lock (myThreads)
            {
                // Walking backwards lets RemoveAt drop entries without skipping the next one.
                for (int i = myThreads.Count - 1; i >= 0; i--)
                {
                    DVBLinkThread th = myThreads[i];
                    // A finished thread that still has queued results is kept until they are
                    // drained.
                    if (th.IsFinished() && !th.HasData())
                    {
                        myThreads.RemoveAt(i);
                        CleanThread(th);
                    }
                }
            }
        }

        void Process_ResultsFromThread(object sender, EventArgs args)
        {
            // NotifyHasResults passes the thread as sender; any other sender makes every thread
            // drain.
            DVBLinkThread currThread = sender as DVBLinkThread;
            if (currThread != null)
            {
                Process(currThread);
            }
            else
            {
                lock (myThreads)
                {
                    for (int i = 0; i < myThreads.Count; i++)
                    {
                        Process(myThreads[i]);
                    }
                }
            }
            // Cleaning right after draining lets a thread whose last result was just handled be
            // removed at once.
            CleanDeadThread();
        }
        private void Process(DVBLinkThread thr)
        {
            List<DVBLinkResult> res = thr.GetData();
            for (int i = 0; res != null && i < res.Count; i++)
            {
                ProcessResult(res[i]);
            }
        }
        private void TimerProcess_Results(object sender, EventArgs args)
        {
            CleanDeadThread();
        }
        
        private void ProcessResult(DVBLinkResult result)
        {
            if (result != null)
            {
                if (result.ErrorCode == StatusCode.Ok)
                {
                    // With an external handler set, the overridable DataProcessing and
                    // ErrorProcessing are bypassed, and only the command name with the payload or
                    // the status is passed on.
                    if (myExternHandler == null)
                    {
                        DataProcessing(result);
                    }
                    else
                    {
                        myExternHandler.DataProcessing(result.SourceParams.Command, result.ResultData);
                    }
                }
                else
                {
                    if (myExternHandler == null)
                    {
                        ErrorProcessing(result);
                    }
                    else
                    {
                        myExternHandler.ErrorProcessing(result.SourceParams.Command, result.ErrorCode);
                    }
                }
            }
        }

        private DVBLinkParams StartGetData(string command, object data)
        {
            // The returned object is the same one that each DVBLinkResult of this request carries
            // as SourceParams, so callers can match results to requests.
            DVBLinkParams param = new DVBLinkParams(command, data, DVBLinkParams);
            DVBLinkThread thr = new DVBLinkThread(param, 45, this);
            // Subscribed before StartThread, so a result raised right after the start still
            // reaches this provider.
            thr.HasResult += Process_ResultsFromThread;
            thr.StartThread();
            myThreads.Add(thr);
            if (myCleaningTimer == null)
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that creates it; once
                // created, it runs every second until Dispose.
                myCleaningTimer = new System.Windows.Threading.DispatcherTimer();
                myCleaningTimer.Tick += TimerProcess_Results;
                myCleaningTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 1000);
                myCleaningTimer.Start();
            }
            return param;
        }
        public virtual void ErrorProcessing(DVBLinkResult result)
        {
            // A status that carries an exception logs it together with the status and command; any
            // other status logs only the text.
            if (result.ErrorCode.ex != null)
            {
                Logger.Log(result.ErrorCode.ex, "[" + result.ErrorCode.Status.ToString() + " call:" + result.SourceParams.Command + "]");
            }
            else
            {
                Logger.LogError(result.ErrorCode.Status.ToString() + " call:" + result.SourceParams.Command);
            }
        }
        public abstract void DataProcessing(DVBLinkResult result);

        public DVBLinkParams GetChannels(ChannelsRequest request)
        {
            Logger.LogInfo("Waiting for channels");
            return StartGetData(DVBLink.Mobile.DataProvider.GET_CHANNELS_CMD, request);
        }

        public DVBLinkParams GetMediaObject(MediaObjectRequester request)
        {
            Logger.LogInfo("Waiting for media objects");
            return StartGetData(DVBLink.Mobile.DataProvider.GET_OBJECT_CMD, request);
        }
        public DVBLinkParams RemoveMediaObject(MediaObjectRemover request)
        {
            Logger.LogInfo("Removing media object");
            return StartGetData(DVBLink.Mobile.DataProvider.REMOVE_OBJECT_CMD, request);
        }
        public DVBLinkParams SearchEpg(EpgSearcher request)
        {
            Logger.LogInfo("Waiting for Epg");
            return StartGetData(DVBLink.Mobile.DataProvider.SEARCH_EPG_CMD, request);
        }
        public DVBLinkParams GetSchedules(SchedulesRequest request)
        {
            Logger.LogInfo("Waiting for Schedules");
            return StartGetData(DVBLink.Mobile.DataProvider.GET_SCHEDULES_CMD, request);
        }
        public DVBLinkParams GetRecordings(RecordingsRequest request)
        {
            Logger.LogInfo("Waiting for Recordings");
            return StartGetData(DVBLink.Mobile.DataProvider.GET_RECORDINGS_CMD, request);
        }
        public DVBLinkParams PlayChannel(RequestStream request)
        {
            Logger.LogInfo("Waiting for channel stream", true);
            return StartGetData(DVBLink.Mobile.DataProvider.PLAY_CHANNEL_CMD, request);
        }
        public DVBLinkParams StopChannel(StopStream request)
        {
            Logger.LogInfo("Stopping channel stream");
            return StartGetData(DVBLink.Mobile.DataProvider.STOP_CHANNEL_CMD, request);
        }
        public DVBLinkParams AddSchedule(Schedule request)
        {
            Logger.LogInfo("Adding Schedule");
            return StartGetData(DVBLink.Mobile.DataProvider.ADD_SCHEDULE_CMD, request);
        }
        public DVBLinkParams UpdateSchedule(update_schedule request)
        {
            Logger.LogInfo("Update Schedule");
            return StartGetData(DVBLink.Mobile.DataProvider.UPDATE_SCHEDULE_CMD, request);
        }
        public DVBLinkParams RemoveSchedule(ScheduleRemover schedule)
        {
            Logger.LogInfo("Removing Schedule");
            return StartGetData(DVBLink.Mobile.DataProvider.REMOVE_SCHEDULE_CMD, schedule);
        }
        public DVBLinkParams RemoveRecording(RecordingRemover recording)
        {
            Logger.LogInfo("Removing Recording");
            return StartGetData(DVBLink.Mobile.DataProvider.REMOVE_RECORDING_CMD, recording);
        }
        /// <summary>
        /// Base settings passed into each request's DVBLinkParams.
        /// </summary>
        protected DVBLinkParams DVBLinkParams{ get; private set;}
        /// <summary>
        /// Locked on itself whenever it is walked or cleared.
        /// </summary>
        private List<DVBLinkThread> myThreads = new List<DVBLinkThread>();
        private System.Windows.Threading.DispatcherTimer myCleaningTimer; 
        private IDataProvider myExternHandler = null;
    }
}
