// Stands in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook.dll).
// Only the types and members the add-in and the host use, under their PIA names and signatures,
// declared as plain C# interfaces; OutlookStandIn (StandIn*.cs) implements them.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    #region Enums

    /// <summary>Kind of an Outlook item.</summary>
    public enum OlItemType
    {
        /// <summary>A mail message.</summary>
        olMailItem = 0,
        /// <summary>An appointment.</summary>
        olAppointmentItem = 1,
    }

    /// <summary>The default folders of a profile.</summary>
    public enum OlDefaultFolders
    {
        /// <summary>The Calendar folder.</summary>
        olFolderCalendar = 9,
    }

    /// <summary>Type of a user property.</summary>
    public enum OlUserPropertyType
    {
        /// <summary>Outlook's own.</summary>
        olOutlookInternal = 0,
        /// <summary>Text.</summary>
        olText = 1,
        /// <summary>A number.</summary>
        olNumber = 3,
        /// <summary>A date and time.</summary>
        olDateTime = 5,
        /// <summary>Yes or no.</summary>
        olYesNo = 6,
        /// <summary>A duration.</summary>
        olDuration = 7,
        /// <summary>Keywords.</summary>
        olKeywords = 11,
        /// <summary>A percentage.</summary>
        olPercent = 12,
        /// <summary>A currency amount.</summary>
        olCurrency = 14,
        /// <summary>A formula.</summary>
        olFormula = 18,
        /// <summary>A combination.</summary>
        olCombination = 19,
        /// <summary>An integer.</summary>
        olInteger = 20,
        /// <summary>An enumeration.</summary>
        olEnumeration = 21,
    }

    /// <summary>Alignment of a view column.</summary>
    public enum OlAlign
    {
        /// <summary>Left.</summary>
        olAlignLeft = 0,
        /// <summary>Centre.</summary>
        olAlignCenter = 1,
        /// <summary>Right.</summary>
        olAlignRight = 2,
    }

    /// <summary>Colour of a category.</summary>
    public enum OlCategoryColor
    {
        /// <summary>No colour.</summary>
        olCategoryColorNone = 0,
        /// <summary>Red.</summary>
        olCategoryColorRed = 1,
        /// <summary>Orange.</summary>
        olCategoryColorOrange = 2,
        /// <summary>Peach.</summary>
        olCategoryColorPeach = 3,
        /// <summary>Yellow.</summary>
        olCategoryColorYellow = 4,
        /// <summary>Green.</summary>
        olCategoryColorGreen = 5,
        /// <summary>Teal.</summary>
        olCategoryColorTeal = 6,
        /// <summary>Olive.</summary>
        olCategoryColorOlive = 7,
        /// <summary>Blue.</summary>
        olCategoryColorBlue = 8,
        /// <summary>Purple.</summary>
        olCategoryColorPurple = 9,
        /// <summary>Maroon.</summary>
        olCategoryColorMaroon = 10,
        /// <summary>Steel.</summary>
        olCategoryColorSteel = 11,
        /// <summary>Dark steel.</summary>
        olCategoryColorDarkSteel = 12,
        /// <summary>Gray.</summary>
        olCategoryColorGray = 13,
        /// <summary>Dark gray.</summary>
        olCategoryColorDarkGray = 14,
        /// <summary>Black.</summary>
        olCategoryColorBlack = 15,
        /// <summary>Dark red.</summary>
        olCategoryColorDarkRed = 16,
        /// <summary>Dark orange.</summary>
        olCategoryColorDarkOrange = 17,
        /// <summary>Dark peach.</summary>
        olCategoryColorDarkPeach = 18,
        /// <summary>Dark yellow.</summary>
        olCategoryColorDarkYellow = 19,
        /// <summary>Dark green.</summary>
        olCategoryColorDarkGreen = 20,
        /// <summary>Dark teal.</summary>
        olCategoryColorDarkTeal = 21,
        /// <summary>Dark olive.</summary>
        olCategoryColorDarkOlive = 22,
        /// <summary>Dark blue.</summary>
        olCategoryColorDarkBlue = 23,
        /// <summary>Dark purple.</summary>
        olCategoryColorDarkPurple = 24,
        /// <summary>Dark maroon.</summary>
        olCategoryColorDarkMaroon = 25,
    }

    /// <summary>How an attachment is attached.</summary>
    public enum OlAttachmentType
    {
        /// <summary>A copy of the file.</summary>
        olByValue = 1,
    }

    /// <summary>Busy status of an appointment.</summary>
    public enum OlBusyStatus
    {
        /// <summary>Free.</summary>
        olFree = 0,
        /// <summary>Tentative.</summary>
        olTentative = 1,
        /// <summary>Busy.</summary>
        olBusy = 2,
        /// <summary>Out of office.</summary>
        olOutOfOffice = 3,
    }

    /// <summary>What closing an inspector does with its item.</summary>
    public enum OlInspectorClose
    {
        /// <summary>Save the item.</summary>
        olSave = 0,
        /// <summary>Discard changes.</summary>
        olDiscard = 1,
        /// <summary>Ask the user.</summary>
        olPromptForSave = 2,
    }

    #endregion

    #region Application

    /// <summary>Handler of the application's Quit.</summary>
    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>Events of the application.</summary>
    public interface ApplicationEvents_11_Event
    {
        /// <summary>Raised when Outlook quits.</summary>
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    /// <summary>The Outlook application.</summary>
    public interface _Application
    {
        /// <summary>The open explorer windows.</summary>
        Explorers Explorers { get; }
        /// <summary>The open inspector windows.</summary>
        Inspectors Inspectors { get; }
        /// <summary>The topmost explorer, or null.</summary>
        Explorer ActiveExplorer();
        /// <summary>The topmost inspector, or null.</summary>
        Inspector ActiveInspector();
        /// <summary>The MAPI session.</summary>
        NameSpace Session { get; }
        /// <summary>Outlook's version, e.g. "16.0".</summary>
        string Version { get; }
        /// <summary>"Outlook".</summary>
        string Name { get; }
        /// <summary>Quits Outlook.</summary>
        void Quit();
    }

    /// <summary>The Outlook application (PIA coclass interface).</summary>
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    /// <summary>The MAPI session.</summary>
    public interface _NameSpace
    {
        /// <summary>The categories of the profile.</summary>
        Categories Categories { get; }
        /// <summary>The name of the profile.</summary>
        string CurrentProfileName { get; }
        /// <summary>The top folders of the stores.</summary>
        Folders Folders { get; }
        /// <summary>A default folder of the profile.</summary>
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        /// <summary>The folder with the given ids; unknown ids throw.</summary>
        MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore);
        /// <summary>Lets the user pick a folder; null on cancel.</summary>
        MAPIFolder PickFolder();
    }

    /// <summary>The MAPI session (PIA coclass interface).</summary>
    public interface NameSpace : _NameSpace
    {
    }

    #endregion

    #region Windows

    /// <summary>Handler of an explorer's SelectionChange.</summary>
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    /// <summary>Handler of an explorer's FolderSwitch.</summary>
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    /// <summary>Handler of an explorer's BeforeItemPaste.</summary>
    public delegate void ExplorerEvents_10_BeforeItemPasteEventHandler(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel);
    /// <summary>Handler of an explorer's Close.</summary>
    public delegate void ExplorerEvents_10_CloseEventHandler();

    /// <summary>Events of an explorer.</summary>
    public interface ExplorerEvents_10_Event
    {
        /// <summary>Raised when the selection changes.</summary>
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        /// <summary>Raised when another folder is shown.</summary>
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        /// <summary>Raised before items are pasted.</summary>
        event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
        /// <summary>Raised when the window closes.</summary>
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>A window showing a folder.</summary>
    public interface _Explorer
    {
        /// <summary>The window's command bars.</summary>
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        /// <summary>The folder shown.</summary>
        MAPIFolder CurrentFolder { get; }
        /// <summary>The selected items.</summary>
        Selection Selection { get; }
        /// <summary>The window title.</summary>
        string Caption { get; }
        /// <summary>Closes the window.</summary>
        void Close();
    }

    /// <summary>A window showing a folder (PIA coclass interface).</summary>
    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    /// <summary>Handler of an inspector's Close.</summary>
    public delegate void InspectorEvents_10_CloseEventHandler();

    /// <summary>Events of an inspector.</summary>
    public interface InspectorEvents_10_Event
    {
        /// <summary>Raised when the window closes.</summary>
        event InspectorEvents_10_CloseEventHandler Close;
    }

    /// <summary>A window showing an item.</summary>
    public interface _Inspector
    {
        /// <summary>The item shown.</summary>
        object CurrentItem { get; }
        /// <summary>The window title.</summary>
        string Caption { get; }
        /// <summary>Closes the window, saving or discarding the item.</summary>
        void Close(OlInspectorClose SaveMode);
    }

    /// <summary>A window showing an item (PIA coclass interface).</summary>
    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    /// <summary>Handler of NewExplorer.</summary>
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    /// <summary>Events of the explorers.</summary>
    public interface ExplorersEvents_Event
    {
        /// <summary>Raised when an explorer opens.</summary>
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    /// <summary>The open explorers.</summary>
    public interface _Explorers : IEnumerable
    {
        /// <summary>Number of open explorers.</summary>
        int Count { get; }
        /// <summary>An explorer by 1-based position.</summary>
        Explorer this[object Index] { get; }
    }

    /// <summary>The open explorers (PIA coclass interface).</summary>
    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    /// <summary>Handler of NewInspector.</summary>
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    /// <summary>Events of the inspectors.</summary>
    public interface InspectorsEvents_Event
    {
        /// <summary>Raised when an inspector opens.</summary>
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    /// <summary>The open inspectors.</summary>
    public interface _Inspectors : IEnumerable
    {
        /// <summary>Number of open inspectors.</summary>
        int Count { get; }
        /// <summary>An inspector by 1-based position.</summary>
        Inspector this[object Index] { get; }
    }

    /// <summary>The open inspectors (PIA coclass interface).</summary>
    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    /// <summary>The items selected in an explorer.</summary>
    public interface Selection : IEnumerable
    {
        /// <summary>Number of selected items.</summary>
        int Count { get; }
        /// <summary>A selected item by 1-based position.</summary>
        object this[object Index] { get; }
    }

    #endregion

    #region Folders and items

    /// <summary>A folder.</summary>
    public interface MAPIFolder
    {
        /// <summary>The kind of item the folder holds.</summary>
        OlItemType DefaultItemType { get; }
        /// <summary>The folder's id.</summary>
        string EntryID { get; }
        /// <summary>The subfolders.</summary>
        Folders Folders { get; }
        /// <summary>The items.</summary>
        Items Items { get; }
        /// <summary>The folder's name.</summary>
        string Name { get; set; }
        /// <summary>The parent folder, or the NameSpace for a top folder.</summary>
        object Parent { get; }
        /// <summary>The folder's MAPI properties.</summary>
        PropertyAccessor PropertyAccessor { get; }
        /// <summary>The session.</summary>
        NameSpace Session { get; }
        /// <summary>The id of the folder's store.</summary>
        string StoreID { get; }
        /// <summary>The fields defined on the folder.</summary>
        UserDefinedProperties UserDefinedProperties { get; }
    }

    /// <summary>Subfolders of a folder.</summary>
    public interface Folders : IEnumerable
    {
        /// <summary>Adds a subfolder; Type is an <see cref="OlDefaultFolders"/> value (the parent's kind when missing).</summary>
        MAPIFolder Add(string Name, [Optional] object Type);
        /// <summary>Number of folders.</summary>
        int Count { get; }
    }

    /// <summary>Items of a folder, or a restricted set of them.</summary>
    public interface Items : IEnumerable
    {
        /// <summary>Creates an item of the given <see cref="OlItemType"/>; it joins the folder when saved.</summary>
        object Add([Optional] object Type);
        /// <summary>The items matching a filter.</summary>
        Items Restrict(string Filter);
        /// <summary>Number of items.</summary>
        int Count { get; }
        /// <summary>An item by 1-based position.</summary>
        object this[object Index] { get; }
    }

    /// <summary>An appointment.</summary>
    public interface AppointmentItem
    {
        /// <summary>The attachments.</summary>
        Attachments Attachments { get; }
        /// <summary>The body text.</summary>
        string Body { get; set; }
        /// <summary>Free or busy.</summary>
        OlBusyStatus BusyStatus { get; set; }
        /// <summary>Category names separated by ", ".</summary>
        string Categories { get; set; }
        /// <summary>Deletes the item.</summary>
        void Delete();
        /// <summary>Length in minutes.</summary>
        int Duration { get; set; }
        /// <summary>End in UTC.</summary>
        DateTime EndUTC { get; set; }
        /// <summary>The item's id; empty until first saved.</summary>
        string EntryID { get; }
        /// <summary>The location.</summary>
        string Location { get; set; }
        /// <summary>The folder of the item.</summary>
        object Parent { get; }
        /// <summary>The item's MAPI properties.</summary>
        PropertyAccessor PropertyAccessor { get; }
        /// <summary>Whether a reminder is set.</summary>
        bool ReminderSet { get; set; }
        /// <summary>Saves the item.</summary>
        void Save();
        /// <summary>False when the item has changed since it was saved.</summary>
        bool Saved { get; }
        /// <summary>Start in UTC.</summary>
        DateTime StartUTC { get; set; }
        /// <summary>The subject.</summary>
        string Subject { get; set; }
        /// <summary>The user properties.</summary>
        UserProperties UserProperties { get; }
    }

    /// <summary>An attachment.</summary>
    public interface Attachment
    {
        /// <summary>The name shown.</summary>
        string DisplayName { get; set; }
        /// <summary>The file name.</summary>
        string FileName { get; }
        /// <summary>1-based position among the item's attachments.</summary>
        int Index { get; }
        /// <summary>The attachment's MAPI properties.</summary>
        PropertyAccessor PropertyAccessor { get; }
    }

    /// <summary>Attachments of an item.</summary>
    public interface Attachments : IEnumerable
    {
        /// <summary>Attaches a copy of a file.</summary>
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        /// <summary>Number of attachments.</summary>
        int Count { get; }
        /// <summary>An attachment by 1-based position.</summary>
        Attachment this[object Index] { get; }
    }

    /// <summary>A user property of an item.</summary>
    public interface UserProperty
    {
        /// <summary>Removes the property from its item.</summary>
        void Delete();
        /// <summary>The formula.</summary>
        string Formula { get; set; }
        /// <summary>The name.</summary>
        string Name { get; }
        /// <summary>The item.</summary>
        object Parent { get; }
        /// <summary>The type.</summary>
        OlUserPropertyType Type { get; }
        /// <summary>The value.</summary>
        object Value { get; set; }
    }

    /// <summary>User properties of an item.</summary>
    public interface UserProperties : IEnumerable
    {
        /// <summary>Adds a property; AddToFolderFields (true when missing) also defines it on the folder.</summary>
        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
        /// <summary>The property of that name, or null.</summary>
        UserProperty Find(string Name, [Optional] object Custom);
        /// <summary>Removes the property at a 1-based position.</summary>
        void Remove(int Index);
        /// <summary>Number of properties.</summary>
        int Count { get; }
        /// <summary>A property by name (null when absent) or by 1-based position.</summary>
        UserProperty this[object Index] { get; }
    }

    /// <summary>A field defined on a folder.</summary>
    public interface UserDefinedProperty
    {
        /// <summary>Removes the field from its folder.</summary>
        void Delete();
        /// <summary>The formula.</summary>
        string Formula { get; }
        /// <summary>The name.</summary>
        string Name { get; }
        /// <summary>The folder.</summary>
        object Parent { get; }
        /// <summary>The type.</summary>
        OlUserPropertyType Type { get; }
    }

    /// <summary>Fields defined on a folder.</summary>
    public interface UserDefinedProperties : IEnumerable
    {
        /// <summary>Defines a field.</summary>
        UserDefinedProperty Add(string Name, OlUserPropertyType Type, [Optional] object DisplayFormat, [Optional] object Formula);
        /// <summary>The field of that name, or null.</summary>
        UserDefinedProperty Find(string Name);
        /// <summary>Number of fields.</summary>
        int Count { get; }
    }

    /// <summary>Reads and writes MAPI properties by schema name.</summary>
    public interface PropertyAccessor
    {
        /// <summary>Hex text of a binary value.</summary>
        string BinaryToString(object Value);
        /// <summary>Deletes properties; returns the errors, one per name (null for none).</summary>
        object DeleteProperties(object SchemaNames);
        /// <summary>Deletes a property.</summary>
        void DeleteProperty(string SchemaName);
        /// <summary>Values of properties; an error code for an absent one.</summary>
        object GetProperties(object SchemaNames);
        /// <summary>The value of a property; throws when absent.</summary>
        object GetProperty(string SchemaName);
        /// <summary>A local time in UTC.</summary>
        DateTime LocalTimeToUTC(DateTime Value);
        /// <summary>Sets properties; returns the errors (empty when none).</summary>
        object SetProperties(object SchemaNames, object Values);
        /// <summary>Sets a property.</summary>
        void SetProperty(string SchemaName, object Value);
        /// <summary>A binary value from hex text.</summary>
        object StringToBinary(string Value);
    }

    /// <summary>The categories of a profile.</summary>
    public interface Categories : IEnumerable
    {
        /// <summary>Adds a category.</summary>
        Category Add(string Name, [Optional] object Color, [Optional] object ShortcutKey);
        /// <summary>Number of categories.</summary>
        int Count { get; }
        /// <summary>A category by name (null when absent) or by 1-based position.</summary>
        Category this[object Index] { get; }
    }

    /// <summary>A category.</summary>
    public interface Category
    {
        /// <summary>The name.</summary>
        string Name { get; set; }
        /// <summary>The colour.</summary>
        OlCategoryColor Color { get; set; }
    }

    /// <summary>Format of a view column.</summary>
    public interface ColumnFormat
    {
        /// <summary>Alignment.</summary>
        OlAlign Align { get; set; }
        /// <summary>Display format.</summary>
        int FieldFormat { get; set; }
        /// <summary>Header text.</summary>
        string Label { get; set; }
    }

    #endregion
}
