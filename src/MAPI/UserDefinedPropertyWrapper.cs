/*
 * Wraps an Outlook UserDefinedProperty in COMDisposeBase and exposes its Formula, Name, Parent and
 * Type read-only, plus Delete. Nothing is cached: each getter reads the COM object on every
 * access.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class UserDefinedPropertyWrapper : COMDisposeBase<Outlook.UserDefinedProperty>
    {
        Outlook.UserDefinedProperty UserDefinedProperty { get { return COM; } }
        public UserDefinedPropertyWrapper(Outlook.UserDefinedProperty userProp)
            : base(userProp)
        {
        }
        public string Formula
        {
            get
            {
                return UserDefinedProperty.Formula;
            }
        }
        public string Name
        {
            get
            {
                return UserDefinedProperty.Name;
            }
        }
        public object Parent
        {
            get
            {
                // Parent is handed out as a plain object, not wrapped in another COMDisposeBase.
                return UserDefinedProperty.Parent;
            }
        }
        public Outlook.OlUserPropertyType Type
        {
            get
            {
                return UserDefinedProperty.Type;
            }
        }
        public void Delete()
        {
            // Deletes the definition in Outlook; the wrapper itself stays in place.
            UserDefinedProperty.Delete();
        }
    }
}
