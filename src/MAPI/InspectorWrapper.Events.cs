using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
	/// <summary>
	/// The construction and closing of <see cref="InspectorWrapper"/>.
	/// </summary>
	internal abstract partial class InspectorWrapper
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="InspectorWrapper"/> class: gives it an id,
        /// keeps the inspector and its item, lets the subclass initialize, and attaches the
        /// inspector's Close event.
        /// </summary>
        /// <param name="inspector">The Outlook inspector.</param>
        protected InspectorWrapper(Inspector inspector)
        {
            myId = Guid.NewGuid();
            myInspector = inspector;
            myItem = inspector.CurrentItem;
            Initialize();
            // Close is reached through the events interface, since the inspector also has a
            // Close method.
            ((InspectorEvents_10_Event)myInspector).Close += new InspectorEvents_10_CloseEventHandler(OnInspectorClose);
        }

        /// <summary>
        /// Handles the inspector's Close event (and Dispose): detaches the event, lets the subclass
        /// close, and raises <see cref="Closed"/> with this wrapper's id. A second call does
        /// nothing.
        /// </summary>
        private void OnInspectorClose()
        {
            if (myInspector == null)
            {
                return;
            }
            ((InspectorEvents_10_Event)myInspector).Close -= new InspectorEvents_10_CloseEventHandler(OnInspectorClose);
            Close();
            myInspector = null;
            myItem = null;
            if (Closed != null)
            {
                Closed(myId);
            }
        }
	}
}
