/*
 * Wraps an Outlook UserProperties collection and returns each property it yields in a new
 * UserPropertyWrapper, or null when Outlook returns null.
 */
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace AddinImpl.MAPI
{
    public class UserPropertiesWrapper : COMDisposeBase<Outlook.UserProperties>
    {
        Outlook.UserProperties UserProperties { get { return COM; } }
        public UserPropertiesWrapper(Outlook.UserProperties userProps)
            : base(userProps)
        {

        }
        /// <summary>
        /// Index goes straight to Outlook, which accepts a name or a position, and each access
        /// builds a new wrapper.
        /// </summary>
        public UserPropertyWrapper this[object Index]
        {
            get
            {
                Outlook.UserProperty property= UserProperties[Index];
                if(property == null)
                {
                   return null;
                }
                return new UserPropertyWrapper(property);
            }
           
        }
        public UserPropertyWrapper Add(string Name, Outlook.OlUserPropertyType type,  object addToFolderFields = null, object displayFormat = null)
        {
            // Optional arguments left null are passed as Type.Missing, so Outlook applies its own
            // defaults.
            Outlook.UserProperty property = UserProperties.Add(Name, type, addToFolderFields != null ? addToFolderFields : System.Type.Missing ,
                displayFormat != null ? displayFormat : System.Type.Missing);
            if (property == null)
            {
                return null;
            }
            return new UserPropertyWrapper(property);
        }
        public UserPropertyWrapper Find(string Name, object Custom = null)
        {
            // A null Custom is sent as Type.Missing, leaving the search scope to Outlook's
            // default.
            Outlook.UserProperty property =UserProperties.Find(Name, Custom != null? Custom : System.Type.Missing);
            if (property == null)
            {
                return null;
            }
            return new UserPropertyWrapper(property);
        }
        public void Remove(int Index)
        {
            // Removes by position only; there is no overload here that takes a name.
            UserProperties.Remove(Index);
        }

    }
}
