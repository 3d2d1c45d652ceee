/*
 * Wraps an Outlook folder and finds sub-folders and items through user-defined properties. Items
 * are found by turning field/value pairs into an Outlook @SQL Restrict filter. Sub-folders are
 * tagged with a folder-level property whose name is the id. The GetCreate methods look up first
 * and create only on a miss. Public methods forward to private underscore counterparts. The folder
 * type is read from PR_FOLDER_TYPE through the property accessor, and it decides whether
 * folder-level definitions are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinImpl.Listing;
using AddinImpl.Processor;

namespace AddinImpl.MAPI
{
    public class MAPIFolderWrapper : OutlookItemWrapper<Outlook.MAPIFolder>
    {
        public Outlook.MAPIFolder MAPIFolder { get { return COM; } }

        public MAPIFolderWrapper(Outlook.MAPIFolder folder)
            : base(folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");
        }

        public override void Save()
        {
            // Calling Save on a folder wrapper always throws, so folder changes must not be routed
            // through the item Save path.
            throw new NotImplementedException("MAPIFolder has no Save() implementation");
        }
        
        public MAPIFolderWrapper Detach()
        {
            // DetachNoDispose takes the folder out of this wrapper through the base Detach. The
            // result is rewrapped so the caller gets a wrapper it owns, or null when the base
            // Detach returns null.
            Outlook.MAPIFolder folder = DetachNoDispose();
            
            return folder != null? new MAPIFolderWrapper(folder) : null;
        }
        
        public Outlook.MAPIFolder DetachNoDispose()
        {
            return base.Detach();
        }

        public override string EntryID { get { return MAPIFolder.EntryID; } }

        public override string Subject
        {
            // For folders the item Subject maps to the folder's display Name, so setting it
            // renames the folder.
            get { return MAPIFolder.Name; }
            set { MAPIFolder.Name = value; }
        }
        
        public Outlook.Folders Folders  { get { return MAPIFolder.Folders; } }

        public override MAPIFolderWrapper ParentFolder
        {
            get
            {
                // The as-cast gives null when Parent is not a MAPIFolder, and the property then
                // returns null instead of throwing.
                Outlook.MAPIFolder parentFolder = MAPIFolder.Parent as Outlook.MAPIFolder;
                return parentFolder != null ? new MAPIFolderWrapper(parentFolder) : null;
            }
        }

        /// <summary>
        /// Returns the current UTC clock time; nothing is read from the folder.
        /// </summary>
        public DateTime GetSelectedTimeUTC { get { return DateTime.UtcNow; } }

        public object GetCreateItem(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            return _GetCreateItem(uDefList, olType);
        }

        private object _GetCreateItem(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            // Reuses the first item that matches every field/value pair. Otherwise a new item of
            // olType is added that carries none of the uDefList values, so the caller still has to
            // set them.
            object item = FindItem(uDefList, olType);
            return (item != null ? item : MAPIFolder.Items.Add(olType));
        }


        public object FindItem(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            return _FindItem(uDefList, olType);
        }

        private object _FindItem(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            using (var items = FindItems(uDefList, olType))
            {
                // Outlook collections start at index 1, so Items[1] is the first restricted match.
                if (ItemsWrapper.IsValid(items) && items.Items.Count > 0)
                    return items.Items[1];
            }

            return null;
        }

        public ItemsWrapper FindItems(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            return _FindItems(uDefList, olType);
        }

        private ItemsWrapper _FindItems(List<UserDefinedFieldValue> uDefList, Outlook.OlItemType olType)
        {
            string filter = "";
            char quote = '\"';

            for (int i = 0; i < uDefList.Count; i++)
            {
                // Every field must already be defined on the folder; if any one is missing, the
                // whole search returns null instead of filtering.
                using (var userProperty = FindUserDefinedProperty(uDefList[i]))
                {
                    if (userProperty == null) return null;
                }

                if (filter.Length > 0)
                    filter += " AND ";

                // A Text equal to ourExistsTag asks only that the property exists; any other Text
                // is an equality test. Field A = x plus field B existing gives @SQL=("<schema>A"
                // ='x' AND NOT("<schema>B" IS NULL)), where <schema> is
                // TheOutlookUserDefineFieldSchema.
                if (uDefList[i].Text != ProcessListingData.ourExistsTag)
                    filter += quote + MAPIConstants.TheOutlookUserDefineFieldSchema + uDefList[i].PropertyName + quote + " ='" + EscapeFilterValue(uDefList[i].Text) + "'";
                else
                    filter += "NOT(" + quote + MAPIConstants.TheOutlookUserDefineFieldSchema + uDefList[i].PropertyName + quote + " IS NULL)";
            }

            // An empty uDefList leaves the filter empty, so no Restrict runs and null is returned.
            if (!String.IsNullOrEmpty(filter))
            {
                filter = "@SQL=(" + filter + ")";
                return new ItemsWrapper(MAPIFolder.Items.Restrict(filter));
            }

            return null;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles each single quote, so it's becomes it''s and stays inside the quoted filter
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        public MAPIFolderWrapper GetSubFolder(string id)
        {
            return _GetSubFolder(id);
        }

        private MAPIFolderWrapper _GetSubFolder(string id)
        {
            // The id serves as the name of a folder-level user-defined property; a sub-folder
            // matches when it defines a property with that name.
            FolderUserDefinedFieldDefinition listProp = new FolderUserDefinedFieldDefinition(null, id, Outlook.OlUserPropertyType.olText);

            foreach (Outlook.MAPIFolder folder in Folders)
            {
                // An exception from one sub-folder is swallowed and the loop moves on to the next.
                try
                {
                    using (MAPIFolderWrapper subFolder = new MAPIFolderWrapper(folder))
                    {
                        // A match is handed out through Detach, so the returned wrapper owns the
                        // folder rather than the one the using disposes.
                        if (subFolder.FindUserDefinedProperty(listProp) != null)
                            return subFolder.Detach();
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        private MAPIFolderWrapper _GetSubFolderByName(string name)
        {
            foreach (Outlook.MAPIFolder folder in Folders)
            {
                try
                {
                    using (MAPIFolderWrapper subFolder = new MAPIFolderWrapper(folder))
                    {
                        if (subFolder.Subject == name)
                            return subFolder.Detach();
                    }
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        public MAPIFolderWrapper GetCreateSubFolder(string id, string name)
        {
            return _GetCreateSubFolder(id, name);
        }

        private MAPIFolderWrapper _GetCreateSubFolder(string id, string name)
        {
            MAPIFolderWrapper result;
            // Order matters: the id tag is tried first, then the display name, and only then is a
            // folder created, so an existing folder is not duplicated.
            result = GetSubFolder(id);
            if (result != null)
                return result;

            FolderUserDefinedFieldDefinition listProp = new FolderUserDefinedFieldDefinition(null, id, Outlook.OlUserPropertyType.olText);

            result = _GetSubFolderByName(name);
            if (result != null)
            {
                // A folder found only by name first loses every property whose name contains
                // ourFolderChannelTag. The id property is then added, so a later GetSubFolder(id)
                // finds it.
                result.RemoveListingKey();
                result.MAPIFolder.UserDefinedProperties.Add(listProp.PropertyName, listProp.Type, (listProp.FieldFormat == null) ? Type.Missing: listProp.FieldFormat, Type.Missing);
                
                return result;
            }

            // A new sub-folder is created as a calendar folder and tagged with the id property in
            // the same way.
            MAPIFolderWrapper newFolder = new MAPIFolderWrapper(Folders.Add(name,Outlook.OlDefaultFolders.olFolderCalendar));
            newFolder.MAPIFolder.UserDefinedProperties.Add(listProp.PropertyName, listProp.Type, (listProp.FieldFormat == null) ? Type.Missing : listProp.FieldFormat, Type.Missing);
            
            return newFolder;
        }

        public EpgListingKey GetFolderListingKey()
        {
            return _GetFolderListingKey();
        }

        private EpgListingKey _GetFolderListingKey()
        {
            try
            {
                // Takes the first property whose name contains ourFolderChannelTag and still has
                // text left once every occurrence of the tag is removed. For a name that is the
                // tag followed by 42, the key's first value is 42. Any exception, such as a failed
                // cast, ends the search with null.
                foreach (object item in MAPIFolder.UserDefinedProperties)
                {
                    using (UserDefinedPropertyWrapper prop = new UserDefinedPropertyWrapper((Outlook.UserDefinedProperty)item))
                    {
                        if (prop.Name.Contains(ProcessListingData.ourFolderChannelTag))
                        {
                            string val = prop.Name.Replace(ProcessListingData.ourFolderChannelTag, "");
                            if (!String.IsNullOrEmpty(val))
                                return new EpgListingKey(val, "", null, null);
                        }
                    }
                }
            }
            catch(Exception)
            {
                //no user properties
            }

            return null;
        }

        public void RemoveListingKey()
        {
            _RemoveListingKey();
        }

        private void _RemoveListingKey()
        {
            try
            {
                foreach (object item in MAPIFolder.UserDefinedProperties)
                {
                    using (UserDefinedPropertyWrapper prop = new UserDefinedPropertyWrapper((Outlook.UserDefinedProperty)item))
                    {
                        // Deletes each property whose name contains the tag. An exception stops
                        // the pass silently and leaves later properties in place.
                        if (prop.Name.Contains(ProcessListingData.ourFolderChannelTag))
                            prop.Delete();
                    }
                }
            }
            catch (Exception)
            {
                //no user properties
            }
        }

        public override PropertyAccessorWrapper MAPIAccessor
        {
            // Each read wraps a fresh PropertyAccessor, which the base-class helpers dispose with
            // using.
            get { return new PropertyAccessorWrapper(MAPIFolder.PropertyAccessor); }
        }

        public override UserPropertiesWrapper UserProperties
        {
            // Returning null makes the base class's GetUserDefinedProperty return null for every
            // folder wrapper.
            get { return null; }
        }

        public override string StoreID { get { return MAPIFolder.StoreID; } }

        public Outlook.OlItemType DefaultItemType { get { return MAPIFolder.DefaultItemType; } }
     
        public bool CanCustomizeViews { get { return IsGenericFolder; } }

        /// <summary>
        /// Both checks read PR_FOLDER_TYPE afresh through PropToInt on every call.
        /// CanCustomizeViews is the same test as IsGenericFolder.
        /// </summary>
        public bool IsSearchFolder { get { return (PropToInt(MAPIConstants.PR_FOLDER_TYPE) == (int)MAPIConstants.PR_FOLDER_TYPES.FOLDER_SEARCH); } }

        public bool IsGenericFolder { get { return (PropToInt(MAPIConstants.PR_FOLDER_TYPE) == (int)MAPIConstants.PR_FOLDER_TYPES.FOLDER_GENERIC); } }

        public UserDefinedPropertyWrapper FindUserDefinedProperty(UserDefinedFieldDefinition userProp)
        {
            return _FindUserDefinedProperty(userProp);
        }

        private UserDefinedPropertyWrapper _FindUserDefinedProperty(UserDefinedFieldDefinition userProp)
        {
            try
            {
                // Looks up by PropertyName only; any exception from the lookup is reported as
                // null, the same as not found.
                var prop = this.MAPIFolder.UserDefinedProperties.Find(userProp.PropertyName);
                if (prop != null)
                    return new UserDefinedPropertyWrapper(prop);
            }
            catch (Exception)
            {
            }

            return null;
        }

        public void AddUserPropToFolderLevel(FolderUserDefinedFieldDefinition userProp)
        {
            _AddUserPropToFolderLevel(userProp);
        }

        private void _AddUserPropToFolderLevel(FolderUserDefinedFieldDefinition userProp)
        {
            using (UserDefinedPropertyWrapper prop = FindUserDefinedProperty(userProp))
            {
                // The definition is added only when it is missing and the folder is generic; on
                // other folder types the call does nothing. The empty using only wraps and
                // disposes the newly added property.
                if (prop == null && IsGenericFolder)
                {
                    using (UserDefinedPropertyWrapper newProp = new UserDefinedPropertyWrapper(this.MAPIFolder.UserDefinedProperties.Add(userProp.PropertyName, userProp.Type, (userProp.FieldFormat == null) ? Type.Missing : userProp.FieldFormat, Type.Missing)))
                    {
                    }
                }
            }
        }
    }

}
