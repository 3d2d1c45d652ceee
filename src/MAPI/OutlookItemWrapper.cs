/*
 * Common base for wrapped Outlook items and folders, adding user-defined-property and
 * MAPI-property helpers to the abstract item members. Each helper opens a fresh accessor or
 * property collection from the subclass inside a using and disposes it before returning. Creating
 * a user property first registers its definition on the parent folder, then adds it to the item.
 * Nothing here calls Save.
 */
using System;
using System.Collections.Generic;

namespace AddinImpl.MAPI
{
    public abstract class OutlookItemWrapper<T> : COMDisposeBase<T> where T: class
    {
        public abstract string EntryID { get; }
        public abstract string Subject { get; set;}
        public abstract MAPIFolderWrapper ParentFolder { get; }
        public abstract PropertyAccessorWrapper MAPIAccessor { get; }
        public abstract UserPropertiesWrapper UserProperties { get; }
        public abstract void Save();

        #region Constructor

        protected OutlookItemWrapper(T com)
            : base(com)
        {
        }

        #endregion

        #region Public Accessors

        /// <summary>
        /// The default store id comes from the parent folder, which is disposed after the read; the
        /// folder wrapper overrides this with a direct read.
        /// </summary>
        public virtual string StoreID { get { using (var pfolder = ParentFolder) { return pfolder.StoreID; } } }

        public string MessageId { get { return PropToString(MAPIConstants.PR_MESSAGE_ID); } }

        /// <summary>
        /// Builds a fresh key on each read; null ids become empty strings inside MAPIKey.
        /// </summary>
        public MAPIKey MAPIKey { get { return new MAPIKey(EntryID, StoreID); } }

        #endregion

        #region User Properties

        public UserPropertyWrapper GetUserDefinedProperty(UserDefinedFieldDefinition udField)
        {
            return GetUserDefinedProperty(udField.PropertyName);
        }

        public UserPropertyWrapper GetUserDefinedProperty(string udProp)
        {
            // Returns null when the subclass has no UserProperties, as with the folder wrapper.
            using (var uProperties = UserProperties)
                return uProperties != null ? uProperties.Find(udProp, null) : null;
        }

        public UserPropertyWrapper GetCreateUserDefinedProperty(UserDefinedFieldDefinition udField)
        {
            return (_GetCreateUserDefinedProperty(udField));
        }

        
        private UserPropertyWrapper _GetCreateUserDefinedProperty(UserDefinedFieldDefinition udField)
        {
            UserPropertyWrapper newProp = GetUserDefinedProperty(udField);

            // On a miss the definition goes to the parent folder first, and only then is the
            // property added to the item. The folder definition has a null field format, because a
            // plain definition selects the single-argument FolderUserDefinedFieldDefinition
            // constructor.
            if (newProp == null)
            {
                using (var pFolder = ParentFolder)
                {
                    pFolder.AddUserPropToFolderLevel(new FolderUserDefinedFieldDefinition(udField));
                    using (var uProperties = UserProperties)
                        if (uProperties != null)
                            newProp = uProperties.Add(udField.PropertyName, udField.Type, true, null);
                }

            }

            return newProp;
        }


        public void SetUserDefinedProperties(List<UserDefinedFieldValue> userPropList, bool create)
        {
            _SetUserDefinedProperties(userPropList, create);
        }

        private void _SetUserDefinedProperties(List<UserDefinedFieldValue> userPropList, bool create)
        {
            foreach (UserDefinedFieldValue prop in userPropList)
            {
                using (UserPropertyWrapper uProp = (create)? GetCreateUserDefinedProperty(prop) : GetUserDefinedProperty(prop))
                {
                    // Writes only values that differ. With create false a missing property is
                    // skipped, and nothing is saved here.
                    if (uProp != null && (string)uProp.Value != prop.Text)
                        uProp.Value = prop.Text;
                }
            }
        }

        public void DeleteUserDefinedProperty(string udProp)
        {
            using (var uProp = GetUserDefinedProperty(udProp))
            {
                if (uProp != null)
                    uProp.Delete();
            }
        }

        #endregion

        #region MAPIProps

        public string PropBinaryToString(string mapiProp)
        {
            using (var pa = MAPIAccessor)
            {
                object val = GetProperty(pa, mapiProp);
                // A missing value gives an empty string instead of null.
                return val != null ? pa.BinaryToString(val) : String.Empty;
            }
        }

        public void SetProperties(string[] propNames, object[] values)
        {
            _SetProperties(propNames, values);
        }

        private void _SetProperties(string[] propNames, object[] values)
        {
            using (var pa = MAPIAccessor)
            {
                object ret = pa.SetProperties(propNames, values);
                // The array returned by SetProperties has one entry per name; any non-null entry
                // makes this throw a COMException.
                MAPIValidation.ThrowOnErrorsFromSetProperties(propNames, ret as object[]);
            }
        }

        public void SetProperty(string mapiProp, String value)
        {
            using (var pa = MAPIAccessor)
            {
                pa.SetProperty(mapiProp, value);
            }
        }

        public void SetProperty(string mapiProp, bool value)
        {
            using (var pa = MAPIAccessor)
            {
                pa.SetProperty(mapiProp, value);
            }
        }

        public void SetProperty(string mapiProp, int value)
        {
            using (var pa = MAPIAccessor)
            {
                pa.SetProperty(mapiProp, value);
            }
        }

        public string PropToString(string mapiProp)
        {
            using (var pa = MAPIAccessor)
            {
                object val = GetProperty(pa, mapiProp);
                // A null value reads as an empty string; PropToInt, and through it the folder-type
                // checks, parse this text.
                return val != null ? val.ToString() : String.Empty;
            }
        }

        public int PropToInt(string mapiProp)
        {
            return Convert.ToInt32(PropToString(mapiProp));
        }

        public bool PropToBool(string mapiProp)
        {
            using (var pa = MAPIAccessor)
            {
                object val = GetProperty(pa, mapiProp);
                // A null value reads as false.
                return (val != null ? Convert.ToBoolean(val) : false);
            }
        }

        public static object GetProperty(PropertyAccessorWrapper accessor, string mapiProp)
        {
            // A null accessor gives null instead of an exception.
            if (accessor == null) return null;
            return accessor.GetProperty(mapiProp);
        }

        #endregion
    }
}
