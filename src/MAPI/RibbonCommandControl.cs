/*
 * Adapts a ribbon callback control to OfficeCommandControl: ID is the control's Id and the
 * container is its Context, which the base casts to an Explorer or Inspector.
 */
using MSOutlook = Microsoft.Office.Interop.Outlook;
using MSOffice = Microsoft.Office.Core;


namespace AddinImpl.MAPI
{
    public class RibbonCommandControl : OfficeCommandControl
    {
        private MSOffice.IRibbonControl myControl;

        public RibbonCommandControl(MSOffice.IRibbonControl ctrl)
        {
            myControl = ctrl;
        }

        public override string ID { get { return (myControl.Id); } }

        public override  object ParentContainer
        {
            get { return (myControl.Context); }
        }
    }
}
