/*
 * Inspector wrapper for appointment windows: the base item is cast to AppointmentItem on demand,
 * and Initialize and Close are overridden with empty bodies, so no extra setup or teardown runs.
 */
namespace AddinImpl.MAPI
{
    class CalendarInspectorWrapper : InspectorWrapper
    {
        public CalendarInspectorWrapper(Microsoft.Office.Interop.Outlook.Inspector inspector)
            : base(inspector)
        {
        }

        private Microsoft.Office.Interop.Outlook.AppointmentItem Appointment
        {
            get { return (Microsoft.Office.Interop.Outlook.AppointmentItem)myItem; }
        }

        protected override void Initialize()
        {
        }

        protected override void Close()
        {
            
        }
    }
}
