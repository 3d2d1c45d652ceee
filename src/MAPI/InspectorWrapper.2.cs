using System;
using Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// Raised when an inspector wrapper closes, carrying its ID so the owner can drop it.
    /// </summary>
    delegate void InspectorWrapperClosedEventHandler(Guid id);
}
