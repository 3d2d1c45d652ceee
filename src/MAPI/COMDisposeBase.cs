using System;
using System.Linq;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// The dispose base class for other classes.
    /// </summary>
    public class COMDisposeBase<T> : IDisposable where T : class
    {
        /// <summary>
        /// The com object
        /// </summary>
        private T myComObject;

        /// <summary>
        /// Gets the inner com.
        /// </summary>
        /// <value>
        /// The COM.
        /// </value>
        public T COM
        {
            get
            {
                return myComObject;
            }
        }

        /// <summary>
        /// Releases the COM object.
        /// </summary>
        public virtual void Dispose() 
        {
            _Dispose();
        }

        /// <summary>
        /// Helper for <see cref="Dispose"/>.
        /// </summary>
        private  void _Dispose()
        {
            try
            {
                // Releasing only once and clearing the field makes repeated Dispose calls,
                // including the finaliser's, do nothing.
                if (myComObject != null)
                {
                    // Any failure while releasing is swallowed so a finaliser never throws.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myComObject);
                    myComObject = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="COMDisposeBase{T}"/> class.
        /// </summary>
        /// <param name="com">The com.</param>
        public COMDisposeBase(T com)
        {
            myComObject=com;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="COMDisposeBase{T}"/> class.
        /// This is called when the garbage collector is deleting items.
        /// </summary>
        ~COMDisposeBase()
        {
           // The finaliser releases the COM object if Dispose was never called.
           Dispose();
        }

        /// <summary>
        /// Detaches the internal COM object from this instance.
        /// </summary>
        /// <remarks>This is used to move things in and out of ranges etc.</remarks>
        /// <returns>The detached object</returns>
        public T Detach()
        {
            // After Detach this wrapper no longer owns the object, so disposing it will not
            // release the object; the caller must.
            T ret = myComObject;
            myComObject = null;
            return ret;
        }
    }
}
