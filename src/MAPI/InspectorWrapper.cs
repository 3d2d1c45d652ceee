using System;
using Microsoft.Office.Interop.Outlook;
using AddinImpl.Utils;
using DVBLink_for_Outlook;
using DVBLink_for_Outlook.Properties;
using AddinImpl.Processor;

namespace AddinImpl.MAPI
{
	/// <summary>
	/// The event handler for closing the inspector.
	/// </summary>
	/// <param name="id">The identifier.</param>
	internal delegate void InspectorWrapperClosedEventHandler(Guid id);

	/// <summary>
	/// Wraps an Outlook inspector.
	/// </summary>
	internal abstract partial class InspectorWrapper : IDisposable
	{
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid ID { get { return myId; } }
        /// <summary>
        /// Gets or sets my identifier.
        /// </summary>
        /// <value>
        /// My identifier.
        /// </value>
        private Guid myId { get; set; }

        /// <summary>
        /// Gets the inspector for this wrapper.
        /// </summary>
        /// <value>
        /// My inspector.
        /// </value>
        public Inspector myInspector { get; private set; }

        /// <summary>
        /// Gets the item wrapped by this inspector.
        /// </summary>
        /// <value>
        /// My item.
        /// </value>
        public object myItem { get; private set; }

        /// <summary>
        /// Performs application-defined tasks associated with 
        /// freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                OnInspectorClose();
            }
            catch { }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called when [before first activate].
        /// </summary>
        public virtual void OnBeforeFirstActivate()
        {
            ThisAddIn.Handler.OnBeforeFirstActivate(myItem);
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        protected virtual void Close()
        {
        }

        /// <summary>
        /// Get a wrapper for an inspector.
        /// </summary>
        /// <param name="inspector">The Outlook inspector.</param>
        /// <returns>An <see cref="InspectorWrapper"/> for the item type.</returns>
        public static InspectorWrapper GetWrapperFor(Inspector inspector)
        {
            // Only appointment items get a wrapper; every other item type gives null, which
            // AddWrapper ignores.
            if (inspector.CurrentItem is AppointmentItem)
            {
                return new CalendarInspectorWrapper(inspector);
            }
            return null;
        }

        /// <summary>
        /// Occurs when [closed].
        /// </summary>
        public event InspectorWrapperClosedEventHandler Closed;
	}

	/// <summary>
	/// A class with a collection of Inspectors.
	/// </summary>
	/// <remarks>This keeps track of wrappers.</remarks>
	internal class InspectorWrapperDictionary : System.Collections.Generic.Dictionary<Guid, InspectorWrapper>
	{
        /// <summary>
        /// Gets the wrapper for the specified inspector.
        /// </summary>
        /// <param name="inspector">The Inspector.</param>
        /// <returns>If the wrapper can be found, returns the wrapper, otherwise null.</returns>
        public InspectorWrapper GetWrapper(Inspector inspector)
        {
            foreach(var w in this)
			{
				// Wrappers are matched by the item the inspector shows rather than by the
				// inspector object itself.
				if(w.Value.myInspector.CurrentItem == inspector.CurrentItem)
				{
					return w.Value;
				}
			}
            return null;
        }

        /// <summary>
        /// Adds the wrapper.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        public void AddWrapper(InspectorWrapper wrapper)
        {
            _AddWrapper(wrapper);
        }

        /// <summary>
        /// Internal helper for <see cref="AddWrapper"/>.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        private void _AddWrapper(InspectorWrapper wrapper)
        {
            if (wrapper == null)
            {
                return;
            }
            // The Closed handler is attached before the wrapper is stored, so the dictionary can
            // drop it when it closes.
            wrapper.Closed += OnWrapperClosed;
            this[wrapper.ID] = wrapper;
            // The handler runs as soon as the wrapper is added, before the inspector is first
            // shown.
            wrapper.OnBeforeFirstActivate();
        }

        /// <summary>
        /// Called when a wrapper is closed.
        /// </summary>
        /// <param name="id">The wrapper identifier.</param>
        private void OnWrapperClosed(Guid id)
        {
            // The indexer throws for an id that is not in the dictionary, so a second Closed for
            // the same id fails here.
            InspectorWrapper wrapper = this[id];
            if (wrapper != null)
            {
                wrapper.Closed -= OnWrapperClosed;
            }
            Remove(id);
        }
	}
}
