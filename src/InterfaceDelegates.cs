/*
 * Defines shared types for logging and ribbon refresh: a log severity enum, a log callback
 * delegate, invalidation scopes, and a delegate taking a control ID.
 */
using AddinImpl.MAPI.Version;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;


namespace AddinImpl
{
    public enum LogMessageType { Info, Warning, Error };
    public delegate void BaseLogDelegate(string message, LogMessageType MessageType);
    public enum InvalidateMethod { ALL, EXPLORER, FOLDER, SELECTION };
    public delegate void InvalidateControl(string id);


}
