/*
 * Moves calls from worker threads onto a main-thread SynchronizationContext, for ThreadBase's
 * result notifications. The first instance built while a context is current stores that context in
 * a static field. Each instance keeps that context and the thread it was built on. InvokeRequired
 * compares the calling thread with the stored thread, and Invoke posts the delegate to the
 * context.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace AddinImpl.Background
{
    /// <summary>
    /// Implementation of syncronisation in Outlook Add-in
    /// </summary>
    /// 
    public class Synchronizer : ISynchronizeInvoke
    {
        private static object _invokeLocker = new object();
        /// <summary>
        /// Shared by all instances; only the first constructor call that finds a current context
        /// fills it, and later calls leave it unchanged.
        /// </summary>
        private static SynchronizationContext ourMainContext = null;
        private SynchronizationContext myMainContext = null;
        private Thread myMainThread = null;

        public Synchronizer(Thread mainThread = null, SynchronizationContext mainContext = null)
        {
            lock (_invokeLocker)
            {
                if (ourMainContext == null)
                {
                    Application.DoEvents();
                    if (SynchronizationContext.Current != null)
                    {
                        ourMainContext = SynchronizationContext.Current;
                    }
                }
            }
            // Without arguments the constructing thread counts as the main thread, so instances
            // need to be built on that thread.
            myMainThread = (mainThread != null ? mainThread : Thread.CurrentThread);
            myMainContext = (mainContext != null ? mainContext : ourMainContext);
        }

        public bool InvokeRequired
        {
            get
            {
                // False whenever no context is known, so ThreadBase then calls the handler
                // directly on the worker thread.
                return (myMainContext != null && (Thread.CurrentThread.ManagedThreadId != myMainThread.ManagedThreadId));
            }
        }
        /// <summary>
        /// With the error flag set, a direct call does not compile; a call through the interface
        /// still throws.
        /// </summary>
        [Obsolete("This method is not supported!", true)]
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            throw new System.NotSupportedException("The method or operation is not implemented.");
        }
        [Obsolete("This method is not supported!", true)]
        public Object EndInvoke(IAsyncResult result)
        {
            throw new System.NotSupportedException("The method or operation is not implemented.");
        }
        public Object Invoke(Delegate method, object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            // The static lock keeps posts from all instances in sequence.
            lock (_invokeLocker)
            {
                Object retVal = null;
                SendOrPostCallback d = delegate(Object data)
                {
                    retVal = method.DynamicInvoke(args);
                };

                if (myMainContext != null) // force thread switch as to outlook main thread
                {
                    // Post queues the callback on the main context and does not wait for it to
                    // run.
                    myMainContext.Post(d, method.Target);
                }
                return retVal;
            }
        }
        public Object Invoke(Delegate method)
        {
            return Invoke(method, null);
        }
    }
}
