/*
 * Abstract command control that exposes its container as an Explorer or an Inspector; each cast
 * gives null when the container is not that type.
 */
using MSOutlook = Microsoft.Office.Interop.Outlook;
using MSOffice = Microsoft.Office.Core;


namespace AddinImpl.MAPI
{
    public abstract class OfficeCommandControl
    {
        public abstract string ID { get; }
        public abstract object ParentContainer { get; }

        public virtual MSOutlook.Explorer Explorer
        {
            get { return (ParentContainer as MSOutlook.Explorer); }
        }

        public virtual MSOutlook.Inspector Inspector
        {
            get { return (ParentContainer as MSOutlook.Inspector); }
        }

    }
}
