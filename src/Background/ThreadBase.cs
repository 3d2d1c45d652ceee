/*
 * Provides a restartable worker-thread loop that subclasses fill in through DoWork and optional
 * hooks. StartThread closes any earlier thread, creates a new stop event, and runs BeforeStart on
 * the calling thread. It then starts Process, which calls DoWork(true) once and DoWork(false)
 * again and again until DoWork returns false or a stop is seen. Between calls HasStopRequest waits
 * up to MaxWaitForStop milliseconds on the stop event, so that value also sets the loop's pace.
 * NotifyHasResults raises HasResult, going through the synchronization object when that object
 * asks for a thread switch.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace AddinImpl.Background
{
    /// <summary>
    /// Abstraction of the thread worker
    /// </summary>
    /// 
    public abstract class ThreadBase : IDisposable
    {
        public event EventHandler HasResult;
        /// <summary>
        /// Set once the stop event is seen, and reset only by StartThread.
        /// </summary>
        public bool StopRequest{get; private set; }

        public int MaxWaitForStop {get; private set; }
        private ISynchronizeInvoke mySynchronizationObject { get; set; }

        protected ThreadBase(int maxWaitForStop, ISynchronizeInvoke syncObj)
        {
            MaxWaitForStop = maxWaitForStop;
            mySynchronizationObject = syncObj;
        }

        ~ThreadBase()
        {
            Dispose();
        }

        /// <summary>
        /// A null EventArgs is replaced by EventArgs.Empty on both paths. The handler and the
        /// synchronization object are read once, as the UI thread may unsubscribe or dispose
        /// meanwhile.
        /// </summary>
        protected void NotifyHasResults(EventArgs e = null)
        {
            EventHandler handler = HasResult;
            ISynchronizeInvoke syncObj = mySynchronizationObject;
            if (handler != null)
            {
                if (syncObj != null && syncObj.InvokeRequired)
                {
                    syncObj.Invoke(handler, new object[] { this, (e == null ? EventArgs.Empty : e) });
                }
                else
                {
                    handler(this, e == null ? EventArgs.Empty : e);
                }
            }
        }
        protected virtual string GetThreadName()
        {
            return string.Empty;
        }
        protected virtual void BeforeStart()
        {
            return;
        }
        protected virtual void BeforeExit()
        {
            return;
        }
        protected virtual ApartmentState GetThreadModel()
        {
            return ApartmentState.Unknown;
        }
        public virtual void Dispose()
        {
            CloseThread();
            myThread = null;
            mySynchronizationObject = null;
        }
        /// <summary>
        /// myStop exists only after StartThread has run.
        /// </summary>
        protected void SetStopEvent()
        {
            myStop.Set();
        }
        public void StartThread()
        {
            CloseThread();
            // A new event for each start, so a stop signalled for an earlier run does not end this
            // one.
            myStop = new ManualResetEvent(false);
            myThread = new Thread(Process);
            myThread.Name = GetThreadName();
            StopRequest = false;
            // Runs on the caller's thread before Start, so whatever the subclass sets up is ready
            // when DoWork first runs.
            BeforeStart();
            ApartmentState model = GetThreadModel();
            // SetApartmentState must be called before Start; Unknown keeps the default.
            if (model != ApartmentState.Unknown)
            {
                myThread.SetApartmentState(model);
            }
            myThread.Start();
        }
        public void CloseThread()
        {
            if (myThread != null)
            {
                lock (myThread)
                {
                    if (myThread.IsAlive)
                    {
                        // Signals the loop and waits at most 50 ms; a thread still inside DoWork
                        // may still be running after this call returns.
                        myStop.Set();
                        myThread.Join(50);
                    }
                }
            }
        }
        protected bool HasStopRequest()
        {
            if (StopRequest)
            {
                return true;
            }
            else if(myStop.WaitOne(MaxWaitForStop))
            {
                // The signal is only recorded here and false is still returned, so DoWork(false)
                // runs once more. For example, a signal set during the wait makes StopRequest
                // true, one more DoWork runs, and the next check returns true.
                StopRequest = true;
            }
            return false;
        }
        /// <summary>
        /// True both for a thread that was never started and for one that has ended.
        /// </summary>
        public bool IsFinished()
        {
            if (myThread != null)
            {
                lock (myThread)
                {
                    if (myThread.IsAlive)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        protected abstract bool DoWork(bool firstCall);
        protected void Process()
        {
            // A false first call skips the loop entirely; BeforeExit still runs.
            if (DoWork(true))
            {
                while (!HasStopRequest())
                {
                    if (!DoWork(false))
                    {
                        break;
                    }
                }
            }
            BeforeExit();
        }

        private Thread myThread;
        private ManualResetEvent myStop;
    }
}
