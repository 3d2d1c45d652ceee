// Stands in for Outlook itself behind the interop types (Interop.cs): the application, its session,
// and its explorer and inspector windows, kept in memory and driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Forms = System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using OfficeStandIn;

namespace OutlookStandIn
{
    /// <summary>The in-memory Outlook application.</summary>
    public class StandInApplication : Application
    {
        private readonly StandInNameSpace mySession;
        private readonly StandInExplorers myExplorers = new StandInExplorers();
        private readonly StandInInspectors myInspectors = new StandInInspectors();

        /// <summary>An Outlook of the given version with one store holding the Calendar folder.</summary>
        public StandInApplication(string version = "16.0")
        {
            Version = version;
            mySession = new StandInNameSpace();
        }

        private ApplicationEvents_11_QuitEventHandler myQuit;

        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { myQuit += value; }
            remove { myQuit -= value; }
        }

        /// <summary>The session.</summary>
        public NameSpace Session { get { return mySession; } }
        /// <summary>The open explorers.</summary>
        public Explorers Explorers { get { return myExplorers; } }
        /// <summary>The open inspectors.</summary>
        public Inspectors Inspectors { get { return myInspectors; } }
        /// <summary>The version given to the constructor.</summary>
        public string Version { get; }
        /// <summary>"Outlook".</summary>
        public string Name { get { return "Outlook"; } }

        /// <summary>The explorer opened last and still open, or null.</summary>
        public Explorer ActiveExplorer()
        {
            return myExplorers.Last;
        }

        /// <summary>The inspector opened last and still open, or null.</summary>
        public Inspector ActiveInspector()
        {
            return myInspectors.Last;
        }

        /// <summary>Quits: raises Quit.</summary>
        public void Quit()
        {
            RaiseQuit();
        }

        /// <summary>Opens an explorer on a folder: adds it to Explorers and raises NewExplorer.</summary>
        public StandInExplorer OpenExplorer(MAPIFolder folder)
        {
            var explorer = new StandInExplorer(this, folder);
            myExplorers.Open(explorer);
            return explorer;
        }

        /// <summary>Opens an inspector on an item: adds it to Inspectors (it becomes the active one) and raises NewInspector.</summary>
        public StandInInspector OpenInspector(object item)
        {
            var inspector = new StandInInspector(this, item);
            myInspectors.Open(inspector);
            return inspector;
        }

        /// <summary>Raises the application's Quit event.</summary>
        public void RaiseQuit()
        {
            myQuit?.Invoke();
        }

        internal void Closed(StandInExplorer explorer)
        {
            myExplorers.Remove(explorer);
        }

        internal void Closed(StandInInspector inspector)
        {
            myInspectors.Remove(inspector);
        }
    }

    /// <summary>The session: one store ("Personal Folders") and the profile's categories.</summary>
    public class StandInNameSpace : NameSpace
    {
        private readonly StandInFolder myCalendar;
        private readonly StandInFolders myFolders;

        /// <summary>A session whose store holds only the default Calendar folder.</summary>
        public StandInNameSpace()
        {
            StoreID = StandInFolder.NewID();
            TopFolder = new StandInFolder(this, null, "Personal Folders", OlItemType.olMailItem);
            myCalendar = (StandInFolder)TopFolder.Folders.Add("Calendar", OlDefaultFolders.olFolderCalendar);
            myFolders = new StandInFolders(this, null);
        }

        /// <summary>The store's id, shared by all its folders.</summary>
        public string StoreID { get; }
        /// <summary>The store's top folder, "Personal Folders".</summary>
        public StandInFolder TopFolder { get; }
        /// <summary>The profile's categories.</summary>
        public Categories Categories { get; } = new StandInCategories();
        /// <summary>"Outlook".</summary>
        public string CurrentProfileName { get { return "Outlook"; } }
        /// <summary>The top folders of the stores: <see cref="TopFolder"/>.</summary>
        public Folders Folders { get { return myFolders; } }

        /// <summary>The Calendar folder for olFolderCalendar.</summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (FolderType != OlDefaultFolders.olFolderCalendar)
                throw new COMException("The stand-in has no default folder " + FolderType);
            return myCalendar;
        }

        /// <summary>The folder with that EntryID (and this store's id, when given); throws COMException when there is none.</summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore)
        {
            string storeID = EntryIDStore as string;
            StandInFolder folder = null;
            if (string.IsNullOrEmpty(storeID) || storeID == StoreID)
                folder = AllFolders().FirstOrDefault(f => f.EntryID == EntryIDFolder);
            if (folder == null)
                throw new COMException("The operation failed. An object could not be found.");
            return folder;
        }

        /// <summary>Shows the modal "Select Folder" form; the picked folder, or null on cancel.</summary>
        public MAPIFolder PickFolder()
        {
            using (var form = new FolderPickerForm(AllFolders()))
            {
                return form.ShowDialog() == Forms.DialogResult.OK ? form.SelectedFolder : null;
            }
        }

        /// <summary>The folder at a '/'-separated path of names, with or without the leading "Personal Folders"; null when absent.</summary>
        public StandInFolder FindFolder(string path)
        {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            StandInFolder folder = TopFolder;
            int first = names.Length > 0 && names[0] == TopFolder.Name ? 1 : 0;
            for (int i = first; i < names.Length && folder != null; i++)
                folder = folder.Children.FirstOrDefault(f => f.Name == names[i]);
            return folder;
        }

        /// <summary>Every folder of the store, depth first, the top folder first.</summary>
        public IEnumerable<StandInFolder> AllFolders()
        {
            var stack = new Stack<StandInFolder>();
            stack.Push(TopFolder);
            while (stack.Count > 0)
            {
                StandInFolder folder = stack.Pop();
                yield return folder;
                for (int i = folder.Children.Count - 1; i >= 0; i--)
                    stack.Push(folder.Children[i]);
            }
        }
    }

    /// <summary>Outlook's folder picker: a list of folder paths with OK and Cancel.</summary>
    public class FolderPickerForm : Forms.Form
    {
        private readonly List<StandInFolder> myFolders;
        private readonly Forms.ListBox myList;

        /// <summary>A picker listing the given folders by path.</summary>
        public FolderPickerForm(IEnumerable<StandInFolder> folders)
        {
            myFolders = folders.ToList();
            Text = "Select Folder";
            ClientSize = new System.Drawing.Size(320, 300);
            FormBorderStyle = Forms.FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = Forms.FormStartPosition.CenterScreen;

            myList = new Forms.ListBox { Name = "folderList", Left = 10, Top = 10, Width = 300, Height = 240 };
            foreach (StandInFolder folder in myFolders)
                myList.Items.Add(folder.FolderPath);
            var ok = new Forms.Button { Name = "okButton", Text = "OK", Left = 150, Top = 262, Width = 75, DialogResult = Forms.DialogResult.OK };
            var cancel = new Forms.Button { Name = "cancelButton", Text = "Cancel", Left = 235, Top = 262, Width = 75, DialogResult = Forms.DialogResult.Cancel };
            Controls.Add(myList);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The folder selected in the list, or null.</summary>
        public StandInFolder SelectedFolder
        {
            get { return myList.SelectedIndex >= 0 ? myFolders[myList.SelectedIndex] : null; }
        }
    }

    /// <summary>The open explorers.</summary>
    public class StandInExplorers : Explorers
    {
        private readonly List<StandInExplorer> myExplorers = new List<StandInExplorer>();

        /// <summary>Raised when an explorer opens.</summary>
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        /// <summary>Number of open explorers.</summary>
        public int Count { get { return myExplorers.Count; } }

        /// <summary>An explorer by 1-based position.</summary>
        public Explorer this[object Index] { get { return StandInList.At(myExplorers, Index); } }

        /// <summary>Enumerates the open explorers.</summary>
        public IEnumerator GetEnumerator()
        {
            return myExplorers.ToArray().GetEnumerator();
        }

        internal StandInExplorer Last { get { return myExplorers.LastOrDefault(); } }

        internal void Open(StandInExplorer explorer)
        {
            myExplorers.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }

        internal void Remove(StandInExplorer explorer)
        {
            myExplorers.Remove(explorer);
        }
    }

    /// <summary>The open inspectors.</summary>
    public class StandInInspectors : Inspectors
    {
        private readonly List<StandInInspector> myInspectors = new List<StandInInspector>();

        /// <summary>Raised when an inspector opens.</summary>
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        /// <summary>Number of open inspectors.</summary>
        public int Count { get { return myInspectors.Count; } }

        /// <summary>An inspector by 1-based position.</summary>
        public Inspector this[object Index] { get { return StandInList.At(myInspectors, Index); } }

        /// <summary>Enumerates the open inspectors.</summary>
        public IEnumerator GetEnumerator()
        {
            return myInspectors.ToArray().GetEnumerator();
        }

        internal StandInInspector Last { get { return myInspectors.LastOrDefault(); } }

        internal void Open(StandInInspector inspector)
        {
            myInspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        internal void Remove(StandInInspector inspector)
        {
            myInspectors.Remove(inspector);
        }
    }

    /// <summary>An explorer window; the host drives it.</summary>
    public class StandInExplorer : Explorer
    {
        private readonly StandInApplication myApplication;
        private readonly StandInSelection mySelection = new StandInSelection();
        private ExplorerEvents_10_CloseEventHandler myClose;

        internal StandInExplorer(StandInApplication application, MAPIFolder folder)
        {
            myApplication = application;
            CurrentFolder = folder;
        }

        /// <summary>Raised when the selection changes.</summary>
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        /// <summary>Raised when another folder is shown.</summary>
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
#pragma warning disable CS0067 // the host never pastes
        /// <summary>Raised before items are pasted (the host never pastes).</summary>
        public event ExplorerEvents_10_BeforeItemPasteEventHandler BeforeItemPaste;
#pragma warning restore CS0067

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { myClose += value; }
            remove { myClose -= value; }
        }

        /// <summary>The window's command bars.</summary>
        public Office.CommandBars CommandBars { get; } = new StandInCommandBars();
        /// <summary>The folder shown.</summary>
        public MAPIFolder CurrentFolder { get; private set; }
        /// <summary>The selected items.</summary>
        public Selection Selection { get { return mySelection; } }
        /// <summary>The folder's name and "Outlook".</summary>
        public string Caption { get { return CurrentFolder.Name + " - " + myApplication.Name; } }

        /// <summary>Closes the window: raises Close and leaves Explorers.</summary>
        public void Close()
        {
            myClose?.Invoke();
            myApplication.Closed(this);
        }

        /// <summary>Shows another folder: empties the selection, raises FolderSwitch, then SelectionChange.</summary>
        public void SwitchFolder(MAPIFolder folder)
        {
            CurrentFolder = folder;
            mySelection.Set(new object[0]);
            FolderSwitch?.Invoke();
            SelectionChange?.Invoke();
        }

        /// <summary>Selects items and raises SelectionChange.</summary>
        public void Select(IEnumerable<object> items)
        {
            mySelection.Set(items);
            SelectionChange?.Invoke();
        }

        /// <summary>The user closes the window; same as <see cref="Close"/>.</summary>
        public void CloseWindow()
        {
            Close();
        }
    }

    /// <summary>An inspector window on one item; the host drives it.</summary>
    public class StandInInspector : Inspector
    {
        private readonly StandInApplication myApplication;
        private InspectorEvents_10_CloseEventHandler myClose;

        internal StandInInspector(StandInApplication application, object item)
        {
            myApplication = application;
            CurrentItem = item;
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { myClose += value; }
            remove { myClose -= value; }
        }

        /// <summary>The item shown.</summary>
        public object CurrentItem { get; }

        /// <summary>The appointment's subject and "Appointment".</summary>
        public string Caption
        {
            get { return CurrentItem is AppointmentItem appointment ? appointment.Subject + " - Appointment" : "Untitled"; }
        }

        /// <summary>Closes the window: saves the item for olSave, raises Close and leaves Inspectors.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave && CurrentItem is AppointmentItem appointment)
                appointment.Save();
            myClose?.Invoke();
            myApplication.Closed(this);
        }

        /// <summary>The user closes the window without saving; same as Close(olDiscard).</summary>
        public void CloseWindow()
        {
            Close(OlInspectorClose.olDiscard);
        }
    }

    /// <summary>The items selected in an explorer.</summary>
    public class StandInSelection : Selection
    {
        private List<object> myItems = new List<object>();

        /// <summary>Number of selected items.</summary>
        public int Count { get { return myItems.Count; } }

        /// <summary>A selected item by 1-based position.</summary>
        public object this[object Index] { get { return StandInList.At(myItems, Index); } }

        /// <summary>Enumerates the selected items.</summary>
        public IEnumerator GetEnumerator()
        {
            return myItems.ToArray().GetEnumerator();
        }

        internal void Set(IEnumerable<object> items)
        {
            myItems = items.ToList();
        }
    }

    /// <summary>Helpers shared by the stand-in collections.</summary>
    internal static class StandInList
    {
        /// <summary>The element at a 1-based position; COMException as Outlook's when out of range.</summary>
        public static T At<T>(IList<T> list, object index)
        {
            int i = Convert.ToInt32(index);
            if (i < 1 || i > list.Count)
                throw new COMException("Array index out of bounds.");
            return list[i - 1];
        }

        /// <summary>True when an optional COM argument was left out.</summary>
        public static bool IsMissing(object arg)
        {
            return arg == null || arg is Missing;
        }
    }
}
