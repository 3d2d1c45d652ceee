/*
 * Thin disposable wrapper over an Outlook PropertyAccessor. Each method passes its arguments
 * straight to the accessor method of the same name and returns that method's result unchanged. The
 * item and folder wrappers create one for each property operation.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class PropertyAccessorWrapper : COMDisposeBase<Outlook.PropertyAccessor>
    {
        /// <summary>
        /// Private view of the COM object held by the base class.
        /// </summary>
        Outlook.PropertyAccessor PropertyAccessor { get { return COM; } }

        public PropertyAccessorWrapper(Outlook.PropertyAccessor props)
            :
            base(props)
        {
        }

        public String BinaryToString(Object Value)
        {
            return (PropertyAccessor.BinaryToString(Value));
        }

        public Object DeleteProperties(ref Object SchemaNames)
        {
            return (PropertyAccessor.DeleteProperties(SchemaNames));
        }

        public void DeleteProperty(String SchemaName)
        {
		    PropertyAccessor.DeleteProperty(SchemaName);
        }

        public Object GetProperties(Object SchemaNames)
        {
		    return (PropertyAccessor.GetProperties(SchemaNames));
        }

        public Object GetProperty(String SchemaName)
        {
            return (PropertyAccessor.GetProperty(SchemaName));
        }

        public DateTime LocalTimeToUTC(DateTime Value)
        {
            return (PropertyAccessor.LocalTimeToUTC(Value));
        }

        /// <summary>
        /// Returns the accessor's result for each name; OutlookItemWrapper hands it to
        /// MAPIValidation to check for errors.
        /// </summary>
        public Object SetProperties(Object SchemaNames, Object Values)
        {
            return (PropertyAccessor.SetProperties(SchemaNames, Values));
        }

        public void SetProperty(String SchemaName, Object Value)
        {
            PropertyAccessor.SetProperty(SchemaName, Value);
        }


        public Object StringToBinary(String Value)
        {
            return (PropertyAccessor.StringToBinary(Value));
        }

    }
}
