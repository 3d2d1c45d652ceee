/*
 * Runs one DVBLink server request on a worker thread and queues what comes back for the UI side to
 * collect. BeforeStart gets a provider from the parameters, with this object as its callback
 * target. The first DoWork call starts the request, and later calls, spaced by the 100 ms stop
 * wait, only watch for a server timeout. The provider's DataProcessing and ErrorProcessing calls
 * add DVBLinkResult items to a locked list and raise HasResult, and GetData then empties that
 * list. An error or a timeout ends the thread, while plain data keeps it running until the wait
 * runs out.
 */
using System;
using System.Collections.Generic;
using DVBLink.Mobile;
using AddinImpl.Provider;

namespace AddinImpl.Background
{
    /// <summary>
    /// Implementation of Thread worker for DVBLinkProvider
    /// </summary>
    /// 
    public class DVBLinkThread : ThreadBase , IDataProvider
    {
        /// <summary>
        /// The 100 passed to the base is the stop wait in milliseconds, which also sets how often
        /// the timeout check in _DoWork runs.
        /// </summary>
        public DVBLinkThread(DVBLinkParams par, int maxWaitForServerSeconds, System.ComponentModel.ISynchronizeInvoke syncObj)
            : base(100, syncObj)
        {
            myParam = par;
            myMaxWaitForServerSeconds = maxWaitForServerSeconds;
            // Each instance gets its own ID, registered with Logger here and removed again in
            // Dispose.
            ID = Guid.NewGuid();
            Logger.AddProcessingSrc(ID);
        }
        ~DVBLinkThread()
        {
            Dispose();
        }
        /// <summary>
        /// Cancels the provider's request and stops the thread before the parameters are cleared,
        /// so no request runs on and no result is queued without them.
        /// </summary>
        public override void Dispose()
        {
            // Copied to a local because the worker thread may set myProvider to null between the
            // check and the Cancel call.
            DataProvider provider = myProvider;
            if (provider != null)
            {
                provider.Cancel();
            }
            Logger.RemoveProcessingSrc(ID);
            base.Dispose();
            if (myParam != null)
            {
                myParam = null;
            }
        }

        protected override string GetThreadName()
        {
            // Reads myParam, so StartThread must run before Dispose clears it.
            return myParam.Command;
        }
        protected override void BeforeStart()
        {
            // Passes this object as the IDataProvider, so the provider's callbacks land in
            // DataProcessing and ErrorProcessing.
            myProvider = myParam.AllocProvider(this);
        }

        public bool HasData()
        {
            lock (myResults)
            {
                return myResults.Count > 0;
            }
        }
        public List<DVBLinkResult> GetData()
        {
            return _GetData();
        }
        /// <summary>
        /// Copies and empties the queue under the lock, so each result is handed out once; returns
        /// null rather than an empty list when nothing is queued.
        /// </summary>
        private List<DVBLinkResult> _GetData()
        {
            lock (myResults)
            {
                if (myResults.Count > 0)
                {
                    List<DVBLinkResult> lst = new List<DVBLinkResult>(myResults);
                    myResults.Clear();
                    return lst;
                }
                return null;
            }
        }

        public void ErrorProcessing(string command, ResultStatus error)
        {
            lock (myResults)
            {
                myResults.Add(new DVBLinkResult(myParam, null, error));
                // Setting the stop event makes the worker leave its loop, so any reported error
                // ends the request.
                SetStopEvent();
            }

            // Raised after the lock is released, so the handler can call GetData.
            NotifyHasResults();
        }

        public void DataProcessing(string command, Object result_data)
        {
            lock (myResults)
            {
                // Data does not stop the thread; more results may follow, and each one restarts
                // the timeout window through myLastResultTime.
                myResults.Add(new DVBLinkResult(myParam, result_data, StatusCode.Ok));
                myDataReceived = true;
                myLastResultTime = DateTime.Now;
            }

            NotifyHasResults();
        }

        /// <summary>
        /// Implementation of the thread abstraction 
        /// </summary>
        /// 
        protected override bool DoWork(bool firstCall)
        {
            return _DoWork(firstCall);
        }
        private bool _DoWork(bool firstCall) // false to stop
        {
            if (firstCall)
            {
                try
                {
                    // An exception here becomes an InvalidParam result in the queue, and returning
                    // false ends the thread without another DoWork call.
                    myProvider.StartGetData(myParam.Command, myParam.CommandParam);
                }
                catch (Exception ex)
                {
                    lock (myResults)
                    {
                        DVBLinkResult result = new DVBLinkResult(myParam, null, new ResultStatus(StatusCode.InvalidParam, ex));
                        myResults.Add(result);
                    }
                    myProvider.Cancel();
                    myProvider = null;
                    return false;
                }
                // Starts the timeout window once the request has been sent.
                myLastResultTime = DateTime.Now;
            }
            else
            {
                // Timing out ends the thread; a request that got no data at all ends with a
                // ConnectionError result, so the caller learns of it.
                if ((DateTime.Now - myLastResultTime).TotalSeconds > myMaxWaitForServerSeconds)
                {
                    // With the 45 seconds the base provider passes, 46 seconds with no result
                    // since the start or since the last data end the request here.
                    myProvider.Cancel();
                    myProvider = null;
                    if (!myDataReceived)
                    {
                        ErrorProcessing(myParam.Command, new ResultStatus(StatusCode.ConnectionError,
                            new TimeoutException("No data from the server for " + myMaxWaitForServerSeconds + " seconds")));
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by the provider's callbacks and the UI-side readers; every access locks the list
        /// itself.
        /// </summary>
        private List<DVBLinkResult> myResults = new List<DVBLinkResult>();

        DVBLinkParams myParam;
        DataProvider myProvider;
        DateTime myLastResultTime;
        bool myDataReceived;
        int myMaxWaitForServerSeconds;
        Guid ID;
    }
}
