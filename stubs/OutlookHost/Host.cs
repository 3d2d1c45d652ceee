// Stand-in for Outlook as the host of the add-in (Outlook itself cannot be had here): runs the UI
// thread's message loops (WinForms and the WPF Dispatcher), shows a main window standing for Outlook's,
// starts and shuts down the add-in as Outlook does, and turns typed commands into what a user does in
// Outlook (folders, items, selection, inspectors, ribbon or 2007 command bars, tray icon, dialogs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using AddinImpl;
using AddinImpl.UI;
using DVBLink_for_Outlook;
using OutlookStandIn;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// The Outlook stand-in: one UI thread (STA) running the loops Outlook runs for the add-in, the
    /// in-memory Outlook, the add-in, and the typed commands (see <see cref="Execute"/> and "help").
    /// </summary>
    public partial class Host : IDisposable
    {
        [DllImport("user32")]
        static extern void SetOutlookMainWindow(IntPtr handle, string caption);

        const string ourCaption = "Outlook stand-in";
        const int ourTimeoutSeconds = 120;

        const string ourHelp =
@"Commands (one a line; quote arguments that hold spaces; folder paths like ""Personal Folders/Calendar/BBC One""):
  folders                          the folder tree: path (item count)
  items <folder>                   the folder's items: index, subject, start, duration, location, categories, user properties
  select <folder> [index...]       switch the explorer to the folder and select items (1-based indexes)
  open <folder> <index>            open the item in an inspector (the active window until closed)
  close                            close the active inspector
  ribbon                           the active window's ribbon (Outlook 2007 explorer: its command bars)
  click <id>                       a ribbon button's onAction (2007 explorer: the command bar button with that Tag)
  choose <id> <item id or label>   a drop-down's onAction (2007 explorer: the combo item with that text)
  tray                             the tray icon: visible, text, balloon text, menu items
  tray-click <menu item text>      open the tray menu and click the item
  dialog                           the open dialog's title and controls
  set <control> <value>            a dialog control's text, value, checked state (true/false), selected item or tab page
  check <control> <item> true|false  an item of a checked list box
  press <control>                  click a dialog button (by name or caption)
                                   (a control without a name is named Type#n, as the dialog command shows)
  wait <seconds>                   let the add-in run
  help                             this text
  quit                             shut the add-in down and exit";

        string myVersion;
        bool myUsesCommandBars;
        static readonly object ourUiLock = new object();
        static Control ourUiControl;
        Form myMainForm;
        TextBox myLogBox;
        volatile bool myRunning;
        int myPending;
        StandInApplication myApplication;
        StandInExplorer myExplorer;
        ThisAddIn myAddIn;

        /// <summary>What starting the add-in printed (errors, a dialog that opened).</summary>
        internal string StartReport { get; private set; }

        /// <summary>
        /// A host for the given Outlook version ("12.0" gives the Outlook 2007 command bars).
        /// </summary>
        public Host(string outlookVersion = "16.0")
        {
            myVersion = outlookVersion;
            myUsesCommandBars = int.Parse(outlookVersion.Split('.')[0], CultureInfo.InvariantCulture) < 14;
        }

        /// <summary>The in-memory Outlook the add-in runs in.</summary>
        public StandInApplication Application
        {
            get { return myApplication; }
        }

        /// <summary>
        /// Starts the UI thread with its loops and main window, then starts the add-in on it as
        /// Outlook does.
        /// </summary>
        public void Start()
        {
            _StartUiThread();
            ourUiControl.Invoke((MethodInvoker)_ShowMainWindow);
            StartReport = _Run(_StartAddIn);
            _Log(StartReport);
        }

        /// <summary>Runs <paramref name="func"/> on the UI thread and returns its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            return (T)myMainForm.Invoke(func);
        }

        /// <summary>
        /// Runs one typed command and returns what the program prints. Commands run on the UI thread;
        /// this returns when the command is done or a modal dialog has opened (its contents are then
        /// part of the answer, and later commands drive it).
        /// </summary>
        public string Execute(string commandLine)
        {
            string line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return "";
            List<string> args = _Split(line);
            string command = args[0].ToLowerInvariant();
            args.RemoveAt(0);
            string answer;
            if (command == "help")
                answer = ourHelp;
            else if (!myRunning)
                answer = "error: the Outlook stand-in is not running";
            else if (command == "quit")
                answer = _Quit();
            else if (command == "wait")
                answer = _Wait(args);
            else
            {
                Func<List<string>, string> handler = _Command(command);
                // A modal dialog disables Outlook's windows: only the dialog (and the tray icon) can be used.
                bool needsWindow = new[] { "select", "open", "close", "click", "choose" }.Contains(command);
                answer = handler == null
                    ? "error: unknown command '" + command + "' (see help)"
                    : _Run(() =>
                    {
                        Form dialog = needsWindow ? _TopDialog() : null;
                        if (dialog != null)
                            throw new HostException("dialog \"" + dialog.Text + "\" is open: use dialog, set, check, press");
                        return handler(args);
                    });
            }
            _Log("> " + line + Environment.NewLine + answer);
            return answer;
        }

        /// <summary>Shuts the add-in down as the "quit" command does and ends the UI thread.</summary>
        public void Dispose()
        {
            if (myRunning)
                _Quit();
        }

        Func<List<string>, string> _Command(string name)
        {
            switch (name)
            {
                case "folders": return _Folders;
                case "items": return _Items;
                case "select": return _Select;
                case "open": return _Open;
                case "close": return _Close;
                case "ribbon": return a => _Ribbon();
                case "click": return a => _Click(_Arg(a, 0, "click <id>"));
                case "choose": return a => _Choose(_Arg(a, 0, "choose <id> <item>"), _Rest(a, 1, "choose <id> <item>"));
                case "tray": return _Tray;
                case "tray-click": return _TrayClick;
                case "dialog": return a => { Form f = _TopDialog(); return f == null ? "no dialog open" : _DescribeDialog(f); };
                case "set": return _Set;
                case "check": return _Check;
                case "press": return _Press;
            }
            return null;
        }

        #region UI thread and loops

        /// <summary>
        /// Starts the process's one UI thread, as Outlook has one: Mono's WindowsFormsSynchronizationContext
        /// posts through one control, made on the first UI thread, so every Host of a process shares it.
        /// </summary>
        static void _StartUiThread()
        {
            lock (ourUiLock)
            {
                if (ourUiControl != null)
                    return;
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    ourUiControl = new Control();
                    ourUiControl.CreateControl();
                    // Outlook's Win32 loop also serves the WPF Dispatcher (DispatcherTimer); here a
                    // WinForms timer pushes a Dispatcher frame that ends once the Dispatcher's queue is idle.
                    var pump = new System.Windows.Forms.Timer();
                    // The Dispatcher's queue is served only on these ticks, so a DispatcherTimer
                    // tick or a BeginInvoke callback can run up to about 50 ms late. In Outlook,
                    // the thread's own message loop runs that work as soon as the thread is free.
                    // Each pushed frame ends once the queue holds nothing above SystemIdle
                    // priority.
                    pump.Interval = 50;
                    pump.Tick += _PumpDispatcher;
                    pump.Start();
                    System.Windows.Forms.Application.ThreadException += _OnThreadException;
                    ready.Set();
                    System.Windows.Forms.Application.Run();
                });
                thread.Name = "Outlook stand-in UI";
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
        }

        void _ShowMainWindow()
        {
            myMainForm = new Form();
            myMainForm.Text = ourCaption;
            myMainForm.Width = 640;
            myMainForm.Height = 400;
            myLogBox = new TextBox();
            myLogBox.Multiline = true;
            myLogBox.ReadOnly = true;
            myLogBox.ScrollBars = ScrollBars.Vertical;
            myLogBox.Dock = DockStyle.Fill;
            myMainForm.Controls.Add(myLogBox);
            myMainForm.FormClosed += (sender, e) => myRunning = false;
            myMainForm.Show();
            // Outlook's main window: the add-in's FindWindow finds it, so dialogs and message boxes
            // get it as their owner.
            SetOutlookMainWindow(myMainForm.Handle, ourCaption);
            myRunning = true;
        }

        static void _PumpDispatcher(object sender, EventArgs e)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        static void _OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Console.Error.WriteLine("unhandled exception on the UI thread: " + e.Exception);
        }

        void _Log(string text)
        {
            if (!myRunning || string.IsNullOrEmpty(text))
                return;
            try
            {
                myMainForm.BeginInvoke((MethodInvoker)delegate
                {
                    if (myLogBox.TextLength > 30000)
                        myLogBox.Clear();
                    myLogBox.AppendText(text.Replace("\n", Environment.NewLine) + Environment.NewLine);
                });
            }
            catch (Exception)
            {
                // the loop has ended meanwhile
            }
        }

        /// <summary>Runs func on the UI thread; default(T) when it did not run before the limit.</summary>
        T _UiCall<T>(Func<T> func, DateTime limit)
        {
            IAsyncResult result = myMainForm.BeginInvoke(func);
            TimeSpan left = limit - DateTime.Now;
            if (!result.AsyncWaitHandle.WaitOne(left > TimeSpan.Zero ? left : TimeSpan.Zero))
                return default(T);
            return (T)myMainForm.EndInvoke(result);
        }

        /// <summary>
        /// The open dialogs (visible modal forms, message boxes included; not one whose DialogResult
        /// is set, as it is closing; not the tray icon's balloon, a form on Mono), oldest first. Runs on the UI thread, so an
        /// answer also means that the thread is pumping messages. Null when it did not before the limit.
        /// </summary>
        List<Form> _OpenDialogs(DateTime limit)
        {
            return _UiCall(() => _Dialogs(), limit);
        }

        List<Form> _Dialogs()
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>()
                .Where(f => f != myMainForm && f.Visible && f.Modal && f.DialogResult == DialogResult.None)
                .ToList();
        }

        Form _TopDialog()
        {
            return _Dialogs().LastOrDefault();
        }

        /// <summary>
        /// Posts command to the UI thread and waits until it and the commands it runs inside are done,
        /// or a dialog that was not open before has opened (its contents are added to the answer).
        /// </summary>
        string _Run(Func<string> command)
        {
            DateTime limit = DateTime.Now.AddSeconds(ourTimeoutSeconds);
            List<Form> before = _OpenDialogs(limit) ?? new List<Form>();
            string result = null;
            var done = new ManualResetEvent(false);
            Interlocked.Increment(ref myPending);
            myMainForm.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    result = command();
                }
                catch (Exception e)
                {
                    result = "error: " + _Message(e);
                }
                finally
                {
                    Interlocked.Decrement(ref myPending);
                    done.Set();
                }
            });
            while (true)
            {
                List<Form> open = _OpenDialogs(limit);
                bool isDone = done.WaitOne(0);
                if (open == null)
                    return (isDone ? result + Environment.NewLine : "") + "error: the UI thread is still busy after " + ourTimeoutSeconds + " s";
                Form opened = open.LastOrDefault(f => !before.Contains(f));
                // Each open dialog holds at most the command that opened it: a command waiting on a
                // dialog that has just closed (a nested ShowDialog returning) must end first.
                if (isDone && Thread.VolatileRead(ref myPending) <= open.Count)
                    return opened == null ? result : result + Environment.NewLine + _UiCall(() => _DescribeDialog(opened), limit);
                if (!isDone && opened != null)
                    return _UiCall(() => _DescribeDialog(opened), limit);
                Thread.Sleep(20);
            }
        }

        static string _Message(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e is HostException ? e.Message : e.GetType().Name + ": " + e.Message;
        }

        #endregion

        #region Start, quit, wait

        string _StartAddIn()
        {
            myApplication = new StandInApplication(myVersion);
            myExplorer = myApplication.OpenExplorer(_NameSpace.TopFolder);
            myAddIn = new ThisAddIn(myApplication);
            myRibbon = myAddIn.CreateRibbonExtensibilityObject();
            // Outlook 2007 has no explorer ribbon: it asks only for the inspectors' ribbons.
            if (!myUsesCommandBars)
                _GetCustomUI(ourExplorerRibbon);
            myAddIn.ThisAddIn_Startup(myAddIn, EventArgs.Empty);
            if (!myUsesCommandBars)
                _RibbonOnLoad(ourExplorerRibbon);
            return "Outlook stand-in " + myVersion + " started; explorer on " + _NameSpace.TopFolder.FolderPath;
        }

        string _Quit()
        {
            var answer = new StringBuilder();
            DateTime limit = DateTime.Now.AddSeconds(ourTimeoutSeconds);
            _CloseDialogs(answer, limit);
            answer.AppendLine(_Run(() =>
            {
                if (myApplication != null)
                    myApplication.RaiseQuit();
                // The add-in's Shutdown runs here for every version, after RaiseQuit. By default,
                // Outlook 2010 and later do not raise an add-in's Shutdown when Outlook exits
                // (fast shutdown); only Outlook 2007 does.
                if (myAddIn != null)
                    myAddIn.ThisAddIn_Shutdown(myAddIn, EventArgs.Empty);
                return "add-in shut down";
            }));
            _CloseDialogs(answer, limit);
            try
            {
                myMainForm.BeginInvoke((MethodInvoker)delegate { myMainForm.Close(); });
            }
            catch (Exception)
            {
            }
            for (DateTime end = DateTime.Now.AddSeconds(10); myRunning && DateTime.Now < end; )
                Thread.Sleep(20);
            if (myRunning)
                answer.AppendLine("error: the main window did not close");
            myRunning = false;
            SetOutlookMainWindow(IntPtr.Zero, null);
            return answer.ToString().TrimEnd();
        }

        /// <summary>Closes open dialogs (as the user would) until no command is left running.</summary>
        void _CloseDialogs(StringBuilder answer, DateTime limit)
        {
            while (DateTime.Now < limit)
            {
                List<Form> open = _OpenDialogs(limit);
                if (open == null)
                {
                    answer.AppendLine("error: the UI thread is still busy");
                    return;
                }
                if (open.Count == 0)
                {
                    if (Thread.VolatileRead(ref myPending) == 0)
                        return;
                }
                else
                {
                    Form top = open[open.Count - 1];
                    answer.AppendLine(_UiCall(() => { string title = top.Text; top.Close(); return "closed dialog \"" + title + "\""; }, limit));
                }
                Thread.Sleep(50);
            }
        }

        string _Wait(List<string> args)
        {
            double seconds;
            if (args.Count != 1 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                return "error: usage: wait <seconds>";
            DateTime limit = DateTime.Now.AddSeconds(ourTimeoutSeconds + seconds);
            List<Form> before = _OpenDialogs(limit) ?? new List<Form>();
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            List<Form> open = _OpenDialogs(limit);
            if (open == null)
                return "error: the UI thread is still busy";
            Form opened = open.LastOrDefault(f => !before.Contains(f));
            string answer = "waited " + seconds.ToString(CultureInfo.InvariantCulture) + " s";
            return opened == null ? answer : answer + Environment.NewLine + _UiCall(() => _DescribeDialog(opened), limit);
        }

        #endregion

        #region Folders, items, explorer, inspector

        StandInNameSpace _NameSpace
        {
            get { return (StandInNameSpace)myApplication.Session; }
        }

        string _Folders(List<string> args)
        {
            var answer = new StringBuilder();
            _Folder(_NameSpace.TopFolder, answer);
            return answer.ToString().TrimEnd();
        }

        void _Folder(StandInFolder folder, StringBuilder answer)
        {
            answer.AppendLine(folder.FolderPath + " (" + folder.Items.Count + ")");
            foreach (Outlook.MAPIFolder child in folder.Folders)
                _Folder((StandInFolder)child, answer);
        }

        StandInFolder _FindFolder(string path)
        {
            StandInFolder folder = _NameSpace.FindFolder(path.Trim('/'));
            if (folder == null)
                throw new HostException("no folder '" + path + "'");
            return folder;
        }

        object _Item(StandInFolder folder, int index)
        {
            Outlook.Items items = folder.Items;
            if (index < 1 || index > items.Count)
                throw new HostException("no item " + index + " in '" + folder.FolderPath + "' (it has " + items.Count + ")");
            return items[index];
        }

        string _Items(List<string> args)
        {
            StandInFolder folder = _FindFolder(_Rest(args, 0, "items <folder>"));
            Outlook.Items items = folder.Items;
            var answer = new StringBuilder();
            answer.AppendLine(folder.FolderPath + ": " + items.Count + " item(s)");
            for (int i = 1; i <= items.Count; i++)
            {
                var appointment = items[i] as Outlook.AppointmentItem;
                if (appointment == null)
                {
                    answer.AppendLine(i + ". (not an appointment)");
                    continue;
                }
                DateTime start = DateTime.SpecifyKind(appointment.StartUTC, DateTimeKind.Utc).ToLocalTime();
                answer.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}. {1} | {2:yyyy-MM-dd HH:mm} | {3} min | {4} | {5}",
                    i, appointment.Subject, start, appointment.Duration, appointment.Location, appointment.Categories));
                Outlook.UserProperties properties = appointment.UserProperties;
                var values = new List<string>();
                for (int p = 1; p <= properties.Count; p++)
                {
                    Outlook.UserProperty property = properties[p];
                    values.Add(property.Name + "=" + _Short(Convert.ToString(property.Value, CultureInfo.InvariantCulture)));
                }
                if (values.Count > 0)
                    answer.AppendLine("   " + string.Join("; ", values));
            }
            return answer.ToString().TrimEnd();
        }

        static string _Short(string value)
        {
            value = (value ?? "").Replace("\r", " ").Replace("\n", " ");
            return value.Length > 60 ? value.Substring(0, 57) + "..." : value;
        }

        string _Select(List<string> args)
        {
            var indexes = new List<int>();
            int index;
            while (args.Count > 1 && int.TryParse(args[args.Count - 1], out index))
            {
                indexes.Insert(0, index);
                args.RemoveAt(args.Count - 1);
            }
            StandInFolder folder = _FindFolder(_Rest(args, 0, "select <folder> [index...]"));
            List<object> items = indexes.Select(i => _Item(folder, i)).ToList();
            StandInExplorer explorer = _Explorer;
            bool switched = explorer.CurrentFolder != folder;
            if (switched)
                explorer.SwitchFolder(folder);
            if (!switched || items.Count > 0)
                explorer.Select(items);
            return (switched ? "switched to " : "in ") + folder.FolderPath + ", " + items.Count + " item(s) selected";
        }

        StandInExplorer _Explorer
        {
            get { return (StandInExplorer)(myApplication.ActiveExplorer() ?? myExplorer); }
        }

        string _Open(List<string> args)
        {
            int index;
            if (args.Count < 2 || !int.TryParse(args[args.Count - 1], out index))
                throw new HostException("usage: open <folder> <index>");
            args.RemoveAt(args.Count - 1);
            object item = _Item(_FindFolder(_Rest(args, 0, "open <folder> <index>")), index);
            StandInInspector inspector = myApplication.OpenInspector(item);
            // Outlook asks for an inspector type's ribbon when the first such inspector opens.
            if (item is Outlook.AppointmentItem && !myRibbonXml.ContainsKey(ourAppointmentRibbon))
            {
                _GetCustomUI(ourAppointmentRibbon);
                _RibbonOnLoad(ourAppointmentRibbon);
            }
            return "opened inspector \"" + inspector.Caption + "\"";
        }

        string _Close(List<string> args)
        {
            var inspector = (StandInInspector)myApplication.ActiveInspector();
            if (inspector == null)
                throw new HostException("no inspector open");
            string caption = inspector.Caption;
            inspector.CloseWindow();
            return "closed inspector \"" + caption + "\"";
        }

        #endregion

        #region Tray icon

        static TrayIconAnimate _TrayIcon()
        {
            // Windows' notification area: reached through the Logger's static tray icon.
            FieldInfo field = typeof(Logger).GetField("ourTrayIcon", BindingFlags.NonPublic | BindingFlags.Static);
            return (TrayIconAnimate)field.GetValue(null);
        }

        string _Tray(List<string> args)
        {
            TrayIconAnimate tray = _TrayIcon();
            if (tray == null)
                return "no tray icon";
            var answer = new StringBuilder();
            answer.AppendLine("visible: " + tray.Visible);
            answer.AppendLine("text: " + tray.Text);
            answer.AppendLine("balloon: " + tray.BalloonTipTitle + ": " + tray.BalloonTipText + " (" + tray.BalloonTipIcon + ")");
            if (tray.ContextMenu != null)
                _PopUp(tray.ContextMenu);
            if (tray.ContextMenu != null)
                foreach (MenuItem item in tray.ContextMenu.MenuItems)
                    answer.AppendLine("menu (as opened): [" + (item.Checked ? "x" : " ") + "] " + item.Text);
            return answer.ToString().TrimEnd();
        }

        /// <summary>Raises Popup, as opening the menu does (the add-in updates its items then).</summary>
        static void _PopUp(ContextMenu menu)
        {
            typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(menu, new object[] { EventArgs.Empty });
        }

        string _TrayClick(List<string> args)
        {
            string text = _Rest(args, 0, "tray-click <menu item text>");
            TrayIconAnimate tray = _TrayIcon();
            if (tray == null || tray.ContextMenu == null)
                throw new HostException("no tray icon menu");
            ContextMenu menu = tray.ContextMenu;
            _PopUp(menu);
            MenuItem item = menu.MenuItems.Cast<MenuItem>().FirstOrDefault(m => _Same(m.Text, text));
            if (item == null)
                throw new HostException("no tray menu item '" + text + "'");
            item.PerformClick();
            return "clicked tray menu item \"" + item.Text + "\"";
        }

        #endregion

        #region Dialogs

        Form _Dialog()
        {
            Form dialog = _TopDialog();
            if (dialog == null)
                throw new HostException("no dialog open");
            return dialog;
        }

        static string _DescribeDialog(Form dialog)
        {
            var answer = new StringBuilder();
            answer.AppendLine("dialog \"" + dialog.Text + "\" (" + dialog.GetType().Name + ")");
            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
                answer.AppendLine("  message: " + message.GetValue(dialog));
            foreach (KeyValuePair<Control, int> c in _Controls(dialog, 0))
            {
                answer.Append(' ', 2 * c.Value + 2).Append(c.Key.GetType().Name).Append(' ').Append(_Name(dialog, c.Key))
                    .Append(": ").Append(_Value(c.Key));
                if (!c.Key.Enabled)
                    answer.Append(" (disabled)");
                answer.AppendLine();
            }
            return answer.ToString().TrimEnd();
        }

        /// <summary>A dialog's controls with their depth, looking into containers only.</summary>
        static IEnumerable<KeyValuePair<Control, int>> _Controls(Control parent, int depth)
        {
            foreach (Control c in parent.Controls)
            {
                yield return new KeyValuePair<Control, int>(c, depth);
                if (c is GroupBox || c is Panel || c is TabControl || c is SplitContainer || c is UserControl)
                    foreach (KeyValuePair<Control, int> inner in _Controls(c, depth + 1))
                        yield return inner;
            }
        }

        /// <summary>The control's Name, or for one without a name "Type#n" (n-th of that type in the dialog).</summary>
        static string _Name(Form dialog, Control control)
        {
            if (!string.IsNullOrEmpty(control.Name))
                return control.Name;
            Type type = control.GetType();
            return type.Name + "#" + (_Controls(dialog, 0).Select(c => c.Key).Where(c => c.GetType() == type).ToList().IndexOf(control) + 1);
        }

        static string _Value(Control c)
        {
            var checkedList = c as CheckedListBox;
            if (checkedList != null)
                return string.Join(", ", Enumerable.Range(0, checkedList.Items.Count)
                    .Select(i => "[" + (checkedList.GetItemChecked(i) ? "x" : " ") + "] " + checkedList.Items[i]));
            var list = c as ListBox;
            if (list != null)
                return "items [" + string.Join(", ", list.Items.Cast<object>()) + "] selected \"" + list.SelectedItem + "\"";
            var combo = c as ComboBox;
            if (combo != null)
                return "\"" + combo.Text + "\" items [" + string.Join(", ", combo.Items.Cast<object>()) + "]";
            var check = c as CheckBox;
            if (check != null)
                return "\"" + check.Text + "\" checked=" + check.Checked;
            var radio = c as RadioButton;
            if (radio != null)
                return "\"" + radio.Text + "\" checked=" + radio.Checked;
            var number = c as NumericUpDown;
            if (number != null)
                return number.Value.ToString(CultureInfo.InvariantCulture);
            var picker = c as DateTimePicker;
            if (picker != null)
                return picker.Value.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            var tabs = c as TabControl;
            if (tabs != null)
                return "selected \"" + (tabs.SelectedTab == null ? "" : tabs.SelectedTab.Text) + "\"";
            return "\"" + c.Text + "\"";
        }

        Control _DialogControl(string name)
        {
            Form dialog = _Dialog();
            List<Control> controls = _Controls(dialog, 0).Select(c => c.Key).ToList();
            Control found = controls.FirstOrDefault(c => c.Name == name)
                ?? controls.FirstOrDefault(c => string.IsNullOrEmpty(c.Name) && _Name(dialog, c) == name)
                ?? controls.OfType<ButtonBase>().FirstOrDefault(b => _Same(b.Text.Replace("&", ""), name));
            if (found == null)
                throw new HostException("no control '" + name + "' in dialog \"" + dialog.Text + "\"");
            return found;
        }

        static int _IndexOf(System.Collections.IList items, string text, string controlName)
        {
            for (int i = 0; i < items.Count; i++)
                if (_Same(Convert.ToString(items[i], CultureInfo.InvariantCulture), text))
                    return i;
            throw new HostException("no item '" + text + "' in " + controlName);
        }

        string _Set(List<string> args)
        {
            string name = _Arg(args, 0, "set <control> <value>");
            string value = args.Count > 1 ? string.Join(" ", args.Skip(1)) : "";
            Control c = _DialogControl(name);
            if (c is CheckedListBox)
                throw new HostException(name + " is a checked list box: use check <control> <item> true|false");
            if (c is ListBox)
                ((ListBox)c).SelectedIndex = _IndexOf(((ListBox)c).Items, value, name);
            else if (c is ComboBox)
            {
                var combo = (ComboBox)c;
                int index = -1;
                for (int i = 0; i < combo.Items.Count && index < 0; i++)
                    if (_Same(Convert.ToString(combo.Items[i], CultureInfo.InvariantCulture), value))
                        index = i;
                if (index >= 0)
                    combo.SelectedIndex = index;
                else if (combo.DropDownStyle == ComboBoxStyle.DropDownList)
                    throw new HostException("no item '" + value + "' in " + name);
                else
                    combo.Text = value;
            }
            else if (c is NumericUpDown)
                ((NumericUpDown)c).Value = decimal.Parse(value, CultureInfo.InvariantCulture);
            else if (c is CheckBox)
                ((CheckBox)c).Checked = bool.Parse(value);
            else if (c is RadioButton)
                ((RadioButton)c).Checked = bool.Parse(value);
            else if (c is TabControl)
                ((TabControl)c).SelectedIndex = _IndexOf(((TabControl)c).TabPages.Cast<TabPage>().Select(t => t.Text).ToList(), value, name);
            else if (c is DateTimePicker)
                ((DateTimePicker)c).Value = DateTime.Parse(value, CultureInfo.InvariantCulture);
            else if (c is TextBoxBase)
                c.Text = value;
            else
                throw new HostException(name + " is a " + c.GetType().Name + ", which set does not change");
            return name + " = " + _Value(c);
        }

        string _Check(List<string> args)
        {
            string usage = "check <control> <item> true|false";
            bool value;
            if (args.Count < 3 || !bool.TryParse(args[args.Count - 1], out value))
                throw new HostException("usage: " + usage);
            string name = args[0];
            string item = string.Join(" ", args.Skip(1).Take(args.Count - 2));
            var list = _DialogControl(name) as CheckedListBox;
            if (list == null)
                throw new HostException(name + " is not a checked list box");
            list.SetItemChecked(_IndexOf(list.Items, item, name), value);
            return name + " = " + _Value(list);
        }

        string _Press(List<string> args)
        {
            string name = _Rest(args, 0, "press <control>");
            var button = _DialogControl(name) as IButtonControl;
            if (button == null)
                throw new HostException(name + " is not a button");
            if (!((Control)button).Enabled)
                throw new HostException(name + " is disabled");
            // PerformClick does nothing for a button the user cannot see, e.g. on another tab page.
            if (!((Control)button).Visible)
                throw new HostException(name + " is not visible (on another tab page? set <tab control> <page text>)");
            button.PerformClick();
            return "pressed " + name;
        }

        #endregion

        #region Arguments

        static List<string> _Split(string line)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any)
                        args.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(ch);
                    any = true;
                }
            }
            if (any)
                args.Add(current.ToString());
            return args;
        }

        static string _Arg(List<string> args, int index, string usage)
        {
            if (args.Count <= index)
                throw new HostException("usage: " + usage);
            return args[index];
        }

        /// <summary>The arguments from index on, joined by spaces (so unquoted paths with spaces work).</summary>
        static string _Rest(List<string> args, int index, string usage)
        {
            _Arg(args, index, usage);
            return string.Join(" ", args.Skip(index));
        }

        static bool _Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A command's own error: printed as "error: message".</summary>
        class HostException : Exception
        {
            public HostException(string message) : base(message)
            {
            }
        }

        #endregion
    }
}
