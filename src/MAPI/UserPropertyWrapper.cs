/*
 * Wraps one Outlook UserProperty in COMDisposeBase and passes Formula, Name, Parent, Type, Delete
 * and a read-write Value straight through to the COM object. Nothing is cached, so each access
 * reads Outlook again.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
namespace AddinImpl.MAPI
{
    public class UserPropertyWrapper : COMDisposeBase<Outlook.UserProperty>
    {
        Outlook.UserProperty UserProperty { get { return COM; } }
        public UserPropertyWrapper(Outlook.UserProperty userProp)
            : base(userProp)
        {
        }
        public string Formula
        {
            get
            {
                return UserProperty.Formula;
            }
        }
        public string Name
        {
            get
            {
                return UserProperty.Name;
            }
        }
        public object Parent
        {
            get
            {
                return UserProperty.Parent;
            }
        }
        public Outlook.OlUserPropertyType Type
        {
            get
            {
                return UserProperty.Type;
            }
        }
        public void Delete()
        {
            UserProperty.Delete();
        }

        /// <summary>
        /// Value is untyped, so what it returns and accepts depends on the property's Type, and
        /// assignments go directly to the COM object.
        /// </summary>
        public object Value
        {
            get
            {
                return UserProperty.Value;
            }
            set
            {
                UserProperty.Value = value;
            }
       }
    }
}
