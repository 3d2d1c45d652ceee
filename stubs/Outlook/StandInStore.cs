// Stands in for Outlook's message store behind the interop types (Interop.cs): folders, their items
// (appointments only), user properties, field definitions, attachments, MAPI properties and the
// profile's categories, all kept in memory and computed from what the add-in and host do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>A folder of the store.</summary>
    public class StandInFolder : MAPIFolder
    {
        private readonly StandInNameSpace mySession;
        private readonly StandInFolder myParent;
        private readonly StandInFolders myFolders;
        private readonly StandInItems myItems;
        private readonly StandInUserDefinedProperties myFields;
        private readonly StandInPropertyAccessor myProperties = new StandInPropertyAccessor(null);

        internal StandInFolder(StandInNameSpace session, StandInFolder parent, string name, OlItemType itemType)
        {
            mySession = session;
            myParent = parent;
            Name = name;
            DefaultItemType = itemType;
            EntryID = NewID();
            myFolders = new StandInFolders(session, this);
            myItems = new StandInItems(this, SavedItems);
            myFields = new StandInUserDefinedProperties(this);
            // Every folder of the stand-in is an ordinary (not a search) folder.
            myProperties.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x36010003", 1);
        }

        internal List<StandInFolder> Children { get; } = new List<StandInFolder>();
        internal List<StandInAppointment> SavedItems { get; } = new List<StandInAppointment>();

        /// <summary>The names from "Personal Folders" down to this folder, joined by '/'.</summary>
        public string FolderPath { get { return myParent == null ? Name : myParent.FolderPath + "/" + Name; } }

        /// <summary>olAppointmentItem for calendar folders, olMailItem for others.</summary>
        public OlItemType DefaultItemType { get; }
        /// <summary>The folder's id, fixed when it was made.</summary>
        public string EntryID { get; }
        /// <summary>The subfolders.</summary>
        public Folders Folders { get { return myFolders; } }
        /// <summary>The saved items.</summary>
        public Items Items { get { return myItems; } }
        /// <summary>The folder's name.</summary>
        public string Name { get; set; }
        /// <summary>The parent folder, or the NameSpace for the top folder.</summary>
        public object Parent { get { return (object)myParent ?? mySession; } }
        /// <summary>The folder's MAPI properties (PR_FOLDER_TYPE is 1).</summary>
        public PropertyAccessor PropertyAccessor { get { return myProperties; } }
        /// <summary>The session.</summary>
        public NameSpace Session { get { return mySession; } }
        /// <summary>The store's id.</summary>
        public string StoreID { get { return mySession.StoreID; } }
        /// <summary>The fields defined on the folder.</summary>
        public UserDefinedProperties UserDefinedProperties { get { return myFields; } }

        internal static string NewID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    /// <summary>The subfolders of a folder, or the top folders of the session.</summary>
    public class StandInFolders : Folders
    {
        private readonly StandInNameSpace mySession;
        private readonly StandInFolder myParent;

        internal StandInFolders(StandInNameSpace session, StandInFolder parent)
        {
            mySession = session;
            myParent = parent;
        }

        /// <summary>Adds a subfolder: a calendar for olFolderCalendar, the parent's kind when Type is missing; a name in use is an error.</summary>
        public MAPIFolder Add(string Name, [Optional] object Type)
        {
            if (myParent == null)
                throw new COMException("Cannot create a store.");
            if (myParent.Children.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new COMException("Cannot create the folder.");
            OlItemType itemType = StandInList.IsMissing(Type) ? myParent.DefaultItemType
                : (OlDefaultFolders)Convert.ToInt32(Type) == OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem : OlItemType.olMailItem;
            var folder = new StandInFolder(mySession, myParent, Name, itemType);
            myParent.Children.Add(folder);
            return folder;
        }

        /// <summary>Number of folders.</summary>
        public int Count { get { return _Folders().Count; } }

        /// <summary>Enumerates the folders.</summary>
        public IEnumerator GetEnumerator()
        {
            return _Folders().ToArray().GetEnumerator();
        }

        private List<StandInFolder> _Folders()
        {
            return myParent == null ? new List<StandInFolder> { mySession.TopFolder } : myParent.Children;
        }
    }

    /// <summary>The saved items of a folder, or the result of a Restrict.</summary>
    public class StandInItems : Items
    {
        private const string ourSqlPrefix = "@SQL=(";
        private const string ourUserFieldSchema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

        private readonly StandInFolder myFolder;
        private readonly List<StandInAppointment> myItems;

        internal StandInItems(StandInFolder folder, List<StandInAppointment> items)
        {
            myFolder = folder;
            myItems = items;
        }

        /// <summary>A new, unsaved appointment of the folder (olAppointmentItem, or the folder's kind when missing); it joins the folder at its first Save.</summary>
        public object Add([Optional] object Type)
        {
            OlItemType type = StandInList.IsMissing(Type) ? myFolder.DefaultItemType : (OlItemType)Convert.ToInt32(Type);
            if (type != OlItemType.olAppointmentItem)
                throw new COMException("The stand-in Outlook holds only appointments.");
            return new StandInAppointment(myFolder);
        }

        /// <summary>
        /// The items matching a DASL filter of the form the add-in builds:
        /// <c>@SQL=(</c> clauses joined by <c> AND </c> <c>)</c>, each <c>"schema/Name" ='value'</c>
        /// ('' standing for ') or <c>NOT("schema/Name" IS NULL)</c>, on user properties.
        /// </summary>
        public Items Restrict(string Filter)
        {
            List<KeyValuePair<string, string>> clauses = _ParseFilter(Filter);
            return new StandInItems(myFolder, myItems.Where(item => clauses.All(c => _Matches(item, c.Key, c.Value))).ToList());
        }

        /// <summary>Number of items.</summary>
        public int Count { get { return myItems.Count; } }

        /// <summary>An item by 1-based position.</summary>
        public object this[object Index] { get { return StandInList.At(myItems, Index); } }

        /// <summary>Enumerates the items.</summary>
        public IEnumerator GetEnumerator()
        {
            return myItems.ToArray().GetEnumerator();
        }

        private static bool _Matches(StandInAppointment item, string name, string value)
        {
            UserProperty property = item.UserProperties.Find(name);
            if (property == null || property.Value == null)
                return false;
            return value == null || string.Equals(Convert.ToString(property.Value, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Pairs of property name and value; a null value asks only that the property is set.</summary>
        private static List<KeyValuePair<string, string>> _ParseFilter(string filter)
        {
            var clauses = new List<KeyValuePair<string, string>>();
            int pos = 0;
            _Expect(filter, ref pos, ourSqlPrefix);
            while (true)
            {
                bool exists = string.CompareOrdinal(filter, pos, "NOT(", 0, 4) == 0;
                if (exists)
                    pos += 4;
                _Expect(filter, ref pos, "\"" + ourUserFieldSchema);
                int quote = filter.IndexOf('"', pos);
                if (quote < 0)
                    throw _BadFilter(filter);
                string name = filter.Substring(pos, quote - pos);
                pos = quote + 1;
                string value = null;
                if (exists)
                    _Expect(filter, ref pos, " IS NULL)");
                else
                {
                    _Expect(filter, ref pos, " ='");
                    var text = new System.Text.StringBuilder();
                    while (true)
                    {
                        if (pos >= filter.Length)
                            throw _BadFilter(filter);
                        char c = filter[pos++];
                        if (c != '\'')
                            text.Append(c);
                        else if (pos < filter.Length && filter[pos] == '\'')
                        {
                            text.Append('\'');
                            pos++;
                        }
                        else
                            break;
                    }
                    value = text.ToString();
                }
                clauses.Add(new KeyValuePair<string, string>(name, value));
                if (pos == filter.Length - 1 && filter[pos] == ')')
                    return clauses;
                _Expect(filter, ref pos, " AND ");
            }
        }

        private static void _Expect(string filter, ref int pos, string text)
        {
            if (string.CompareOrdinal(filter, pos, text, 0, text.Length) != 0)
                throw _BadFilter(filter);
            pos += text.Length;
        }

        private static COMException _BadFilter(string filter)
        {
            return new COMException("Cannot parse condition. Error at \"" + filter + "\".");
        }
    }

    /// <summary>An appointment; unsaved until its first Save puts it into its folder.</summary>
    public class StandInAppointment : AppointmentItem
    {
        private readonly StandInFolder myFolder;
        private string mySubject = "";
        private string myLocation = "";
        private string myBody = "";
        private string myCategories = "";
        private DateTime myStartUTC;
        private int myDuration = 30;
        private OlBusyStatus myBusyStatus = OlBusyStatus.olBusy;
        private bool myReminderSet = true;

        internal StandInAppointment(StandInFolder folder)
        {
            myFolder = folder;
            // As Outlook: a new appointment starts at the next half hour and lasts 30 minutes.
            DateTime now = DateTime.UtcNow;
            myStartUTC = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute < 30 ? 0 : 30, 0).AddMinutes(30);
            Attachments = new StandInAttachments(this);
            UserProperties = new StandInUserProperties(this);
            PropertyAccessor = new StandInPropertyAccessor(Changed);
            EntryID = "";
        }

        /// <summary>The attachments.</summary>
        public Attachments Attachments { get; }
        /// <summary>The user properties.</summary>
        public UserProperties UserProperties { get; }
        /// <summary>The item's MAPI properties.</summary>
        public PropertyAccessor PropertyAccessor { get; }
        /// <summary>The item's id; empty until first saved.</summary>
        public string EntryID { get; private set; }
        /// <summary>False after any change, true after Save.</summary>
        public bool Saved { get; private set; }
        /// <summary>The folder of the item.</summary>
        public object Parent { get { return myFolder; } }

        /// <summary>The subject.</summary>
        public string Subject { get { return mySubject; } set { mySubject = value; Changed(); } }
        /// <summary>The location.</summary>
        public string Location { get { return myLocation; } set { myLocation = value; Changed(); } }
        /// <summary>The body text.</summary>
        public string Body { get { return myBody; } set { myBody = value; Changed(); } }
        /// <summary>Category names separated by ", ".</summary>
        public string Categories { get { return myCategories; } set { myCategories = value; Changed(); } }
        /// <summary>Free or busy (busy when new).</summary>
        public OlBusyStatus BusyStatus { get { return myBusyStatus; } set { myBusyStatus = value; Changed(); } }
        /// <summary>Whether a reminder is set (set when new).</summary>
        public bool ReminderSet { get { return myReminderSet; } set { myReminderSet = value; Changed(); } }

        /// <summary>Start in UTC; setting it keeps the duration.</summary>
        public DateTime StartUTC { get { return myStartUTC; } set { myStartUTC = value; Changed(); } }
        /// <summary>Start plus duration; setting it changes the duration.</summary>
        public DateTime EndUTC
        {
            get { return myStartUTC.AddMinutes(myDuration); }
            set { myDuration = (int)(value - myStartUTC).TotalMinutes; Changed(); }
        }
        /// <summary>Length in minutes; setting it moves the end.</summary>
        public int Duration { get { return myDuration; } set { myDuration = value; Changed(); } }

        /// <summary>Saves: the item joins its folder (at the first save, which also gives it its EntryID).</summary>
        public void Save()
        {
            if (!myFolder.SavedItems.Contains(this))
                myFolder.SavedItems.Add(this);
            if (EntryID.Length == 0)
                EntryID = StandInFolder.NewID();
            Saved = true;
        }

        /// <summary>Deletes the item: it leaves its folder.</summary>
        public void Delete()
        {
            myFolder.SavedItems.Remove(this);
        }

        internal void Changed()
        {
            Saved = false;
        }
    }

    /// <summary>The user properties of an appointment.</summary>
    public class StandInUserProperties : UserProperties
    {
        private readonly StandInAppointment myItem;
        private readonly List<StandInUserProperty> myProperties = new List<StandInUserProperty>();

        internal StandInUserProperties(StandInAppointment item)
        {
            myItem = item;
        }

        /// <summary>Adds a property with its type's empty value; unless AddToFolderFields is false, also defines it on the folder when the folder lacks it.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat)
        {
            if (Find(Name) != null)
                throw new COMException("A property named " + Name + " already exists.");
            if (StandInList.IsMissing(AddToFolderFields) || Convert.ToBoolean(AddToFolderFields))
            {
                var folder = (StandInFolder)myItem.Parent;
                if (folder.UserDefinedProperties.Find(Name) == null)
                    folder.UserDefinedProperties.Add(Name, Type, DisplayFormat);
            }
            var property = new StandInUserProperty(this, Name, Type);
            myProperties.Add(property);
            myItem.Changed();
            return property;
        }

        /// <summary>The property of that name (any case), or null.</summary>
        public UserProperty Find(string Name, [Optional] object Custom)
        {
            return myProperties.Find(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Removes the property at a 1-based position.</summary>
        public void Remove(int Index)
        {
            Remove(StandInList.At(myProperties, Index));
        }

        /// <summary>Number of properties.</summary>
        public int Count { get { return myProperties.Count; } }

        /// <summary>A property by name (null when absent) or by 1-based position.</summary>
        public UserProperty this[object Index]
        {
            get { return Index is string name ? Find(name) : StandInList.At(myProperties, Index); }
        }

        /// <summary>Enumerates the properties.</summary>
        public IEnumerator GetEnumerator()
        {
            return myProperties.ToArray().GetEnumerator();
        }

        internal StandInAppointment Owner { get { return myItem; } }

        internal void Remove(StandInUserProperty property)
        {
            if (myProperties.Remove(property))
                myItem.Changed();
        }
    }

    /// <summary>A user property of an appointment.</summary>
    public class StandInUserProperty : UserProperty
    {
        private readonly StandInUserProperties myOwner;
        private object myValue;

        internal StandInUserProperty(StandInUserProperties owner, string name, OlUserPropertyType type)
        {
            myOwner = owner;
            Name = name;
            Type = type;
            switch (type)
            {
                case OlUserPropertyType.olText: myValue = ""; break;
                case OlUserPropertyType.olYesNo: myValue = false; break;
                case OlUserPropertyType.olNumber:
                case OlUserPropertyType.olPercent:
                case OlUserPropertyType.olCurrency: myValue = 0.0; break;
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olDuration: myValue = 0; break;
                case OlUserPropertyType.olDateTime: myValue = new DateTime(4501, 1, 1); break;
            }
        }

        /// <summary>The name.</summary>
        public string Name { get; }
        /// <summary>The type.</summary>
        public OlUserPropertyType Type { get; }
        /// <summary>The formula ("" unless set).</summary>
        public string Formula { get; set; } = "";
        /// <summary>The appointment.</summary>
        public object Parent { get { return myOwner.Owner; } }

        /// <summary>The value; a text property keeps it as a string.</summary>
        public object Value
        {
            get { return myValue; }
            set
            {
                myValue = Type == OlUserPropertyType.olText && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : value;
                myOwner.Owner.Changed();
            }
        }

        /// <summary>Removes the property from its appointment.</summary>
        public void Delete()
        {
            myOwner.Remove(this);
        }
    }

    /// <summary>The fields defined on a folder.</summary>
    public class StandInUserDefinedProperties : UserDefinedProperties
    {
        private readonly StandInFolder myFolder;
        private readonly List<StandInUserDefinedProperty> myFields = new List<StandInUserDefinedProperty>();

        internal StandInUserDefinedProperties(StandInFolder folder)
        {
            myFolder = folder;
        }

        /// <summary>Defines a field; a name already defined is an error.</summary>
        public UserDefinedProperty Add(string Name, OlUserPropertyType Type, [Optional] object DisplayFormat, [Optional] object Formula)
        {
            if (Find(Name) != null)
                throw new COMException("A field named " + Name + " already exists in this folder.");
            var field = new StandInUserDefinedProperty(this, Name, Type, Formula as string ?? "");
            myFields.Add(field);
            return field;
        }

        /// <summary>The field of that name (any case), or null.</summary>
        public UserDefinedProperty Find(string Name)
        {
            return myFields.Find(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Number of fields.</summary>
        public int Count { get { return myFields.Count; } }

        /// <summary>Enumerates the fields.</summary>
        public IEnumerator GetEnumerator()
        {
            return myFields.ToArray().GetEnumerator();
        }

        internal StandInFolder Folder { get { return myFolder; } }

        internal void Remove(StandInUserDefinedProperty field)
        {
            myFields.Remove(field);
        }
    }

    /// <summary>A field defined on a folder.</summary>
    public class StandInUserDefinedProperty : UserDefinedProperty
    {
        private readonly StandInUserDefinedProperties myOwner;

        internal StandInUserDefinedProperty(StandInUserDefinedProperties owner, string name, OlUserPropertyType type, string formula)
        {
            myOwner = owner;
            Name = name;
            Type = type;
            Formula = formula;
        }

        /// <summary>The name.</summary>
        public string Name { get; }
        /// <summary>The type.</summary>
        public OlUserPropertyType Type { get; }
        /// <summary>The formula.</summary>
        public string Formula { get; }
        /// <summary>The folder.</summary>
        public object Parent { get { return myOwner.Folder; } }

        /// <summary>Removes the field from its folder.</summary>
        public void Delete()
        {
            myOwner.Remove(this);
        }
    }

    /// <summary>The attachments of an appointment.</summary>
    public class StandInAttachments : Attachments
    {
        private readonly StandInAppointment myItem;
        private readonly List<StandInAttachment> myAttachments = new List<StandInAttachment>();

        internal StandInAttachments(StandInAppointment item)
        {
            myItem = item;
        }

        /// <summary>Attaches a copy of the file at the path Source, shown as DisplayName (the file name when missing).</summary>
        public Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            string path = (string)Source;
            string fileName = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            var attachment = new StandInAttachment(this, fileName, File.ReadAllBytes(path));
            attachment.DisplayName = DisplayName as string ?? fileName;
            myAttachments.Add(attachment);
            myItem.Changed();
            return attachment;
        }

        /// <summary>Number of attachments.</summary>
        public int Count { get { return myAttachments.Count; } }

        /// <summary>An attachment by 1-based position.</summary>
        public Attachment this[object Index] { get { return StandInList.At(myAttachments, Index); } }

        /// <summary>Enumerates the attachments.</summary>
        public IEnumerator GetEnumerator()
        {
            return myAttachments.ToArray().GetEnumerator();
        }

        internal StandInAppointment Owner { get { return myItem; } }

        internal int IndexOf(StandInAttachment attachment)
        {
            return myAttachments.IndexOf(attachment) + 1;
        }
    }

    /// <summary>An attachment: a copy of a file's bytes.</summary>
    public class StandInAttachment : Attachment
    {
        private readonly StandInAttachments myOwner;
        private string myDisplayName;

        internal StandInAttachment(StandInAttachments owner, string fileName, byte[] content)
        {
            myOwner = owner;
            FileName = fileName;
            Content = content;
            PropertyAccessor = new StandInPropertyAccessor(owner.Owner.Changed);
        }

        /// <summary>The file's bytes as they were when attached.</summary>
        public byte[] Content { get; }
        /// <summary>The file name.</summary>
        public string FileName { get; }
        /// <summary>1-based position among the item's attachments.</summary>
        public int Index { get { return myOwner.IndexOf(this); } }
        /// <summary>The attachment's MAPI properties.</summary>
        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>The name shown.</summary>
        public string DisplayName
        {
            get { return myDisplayName; }
            set { myDisplayName = value; myOwner.Owner.Changed(); }
        }
    }

    /// <summary>MAPI properties kept by schema name; reading an unset one throws as Outlook does.</summary>
    public class StandInPropertyAccessor : PropertyAccessor
    {
        private const int ourNotFound = unchecked((int)0x8004010F);

        private readonly Dictionary<string, object> myValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly System.Action myChanged;

        internal StandInPropertyAccessor(System.Action changed)
        {
            myChanged = changed;
        }

        /// <summary>The value of a property; COMException when it is not set.</summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!myValues.TryGetValue(SchemaName, out value))
                throw _NotFound(SchemaName);
            return value;
        }

        /// <summary>Sets a property.</summary>
        public void SetProperty(string SchemaName, object Value)
        {
            myValues[SchemaName] = Value;
            myChanged?.Invoke();
        }

        /// <summary>Deletes a property; COMException when it is not set.</summary>
        public void DeleteProperty(string SchemaName)
        {
            if (!myValues.Remove(SchemaName))
                throw _NotFound(SchemaName);
            myChanged?.Invoke();
        }

        /// <summary>The values of the named properties; MAPI_E_NOT_FOUND for an unset one.</summary>
        public object GetProperties(object SchemaNames)
        {
            return _Names(SchemaNames).Select(n => myValues.TryGetValue(n, out object v) ? v : ourNotFound).ToArray();
        }

        /// <summary>Sets the named properties to the values; returns no errors (an empty array).</summary>
        public object SetProperties(object SchemaNames, object Values)
        {
            string[] names = _Names(SchemaNames);
            object[] values = ((IEnumerable)Values).Cast<object>().ToArray();
            for (int i = 0; i < names.Length; i++)
                SetProperty(names[i], values[i]);
            return new object[0];
        }

        /// <summary>Deletes the named properties; an empty array when all were set, else MAPI_E_NOT_FOUND for each unset one.</summary>
        public object DeleteProperties(object SchemaNames)
        {
            object[] errors = _Names(SchemaNames).Select(n => myValues.Remove(n) ? null : (object)ourNotFound).ToArray();
            myChanged?.Invoke();
            return errors.All(e => e == null) ? new object[0] : errors;
        }

        /// <summary>Hex text of a byte array.</summary>
        public string BinaryToString(object Value)
        {
            return BitConverter.ToString((byte[])Value).Replace("-", "");
        }

        /// <summary>A byte array from hex text.</summary>
        public object StringToBinary(string Value)
        {
            var bytes = new byte[Value.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(Value.Substring(2 * i, 2), 16);
            return bytes;
        }

        /// <summary>A local time in UTC.</summary>
        public DateTime LocalTimeToUTC(DateTime Value)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Value, DateTimeKind.Unspecified), TimeZoneInfo.Local);
        }

        private static string[] _Names(object schemaNames)
        {
            return ((IEnumerable)schemaNames).Cast<object>().Select(n => (string)n).ToArray();
        }

        private static COMException _NotFound(string schemaName)
        {
            return new COMException("The property \"" + schemaName + "\" is unknown or cannot be found.", ourNotFound);
        }
    }

    /// <summary>The profile's categories; starts empty.</summary>
    public class StandInCategories : Categories
    {
        private readonly List<StandInCategory> myCategories = new List<StandInCategory>();

        /// <summary>Adds a category with the given colour (none when missing); a name in use is an error.</summary>
        public Category Add(string Name, [Optional] object Color, [Optional] object ShortcutKey)
        {
            if (_Find(Name) != null)
                throw new COMException("A category named " + Name + " already exists.");
            var category = new StandInCategory
            {
                Name = Name,
                Color = StandInList.IsMissing(Color) ? OlCategoryColor.olCategoryColorNone : (OlCategoryColor)Convert.ToInt32(Color),
            };
            myCategories.Add(category);
            return category;
        }

        /// <summary>Number of categories.</summary>
        public int Count { get { return myCategories.Count; } }

        /// <summary>A category by name (null when absent) or by 1-based position.</summary>
        public Category this[object Index]
        {
            get { return Index is string name ? _Find(name) : StandInList.At(myCategories, Index); }
        }

        /// <summary>Enumerates the categories.</summary>
        public IEnumerator GetEnumerator()
        {
            return myCategories.ToArray().GetEnumerator();
        }

        private StandInCategory _Find(string name)
        {
            return myCategories.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A category.</summary>
    public class StandInCategory : Category
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }
        /// <summary>The colour.</summary>
        public OlCategoryColor Color { get; set; }
    }
}
