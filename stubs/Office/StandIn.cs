// Stands in for Office itself behind the core interop types (Interop.cs): a ribbon that records
// what the add-in invalidates, and command bars, controls and their events kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>A window's ribbon; records every invalidation the add-in asks for.</summary>
    public class StandInRibbonUI : IRibbonUI
    {
        /// <summary>Each invalidated control id in order; null for a whole <see cref="Invalidate"/>.</summary>
        public List<string> Invalidated { get; } = new List<string>();

        /// <summary>Raised on each invalidation with the control id, or null for a whole one.</summary>
        public event Action<string> InvalidatedControl;

        /// <summary>Records a whole invalidation.</summary>
        public void Invalidate()
        {
            _Record(null);
        }

        /// <summary>Records the invalidation of one control.</summary>
        public void InvalidateControl(string ControlID)
        {
            _Record(ControlID);
        }

        private void _Record(string id)
        {
            Invalidated.Add(id);
            InvalidatedControl?.Invoke(id);
        }
    }

    /// <summary>The control a ribbon callback is made for, as the host makes it.</summary>
    public class StandInRibbonControl : IRibbonControl
    {
        /// <summary>A control with the ribbon XML id and the window it belongs to.</summary>
        public StandInRibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        /// <summary>The control's id.</summary>
        public string Id { get; }
        /// <summary>The window the control belongs to.</summary>
        public object Context { get; }
        /// <summary>The control's tag.</summary>
        public string Tag { get; set; }
    }

    /// <summary>Helpers shared by the command bar classes.</summary>
    internal static class StandInArgs
    {
        /// <summary>True when an optional COM argument was left out.</summary>
        public static bool IsMissing(object arg)
        {
            return arg == null || arg is Missing;
        }

        /// <summary>The error Office gives for a bad argument.</summary>
        public static COMException BadArgument(string what)
        {
            return new COMException("Invalid procedure call or argument: " + what);
        }
    }

    /// <summary>A window's command bars; starts empty.</summary>
    public class StandInCommandBars : CommandBars
    {
        private readonly List<StandInCommandBar> myBars = new List<StandInCommandBar>();

        /// <summary>Adds a new, invisible bar; a name already in use is an error.</summary>
        public CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary)
        {
            string name = StandInArgs.IsMissing(Name) ? "Custom " + (myBars.Count + 1) : (string)Name;
            if (_Find(name) != null)
                throw StandInArgs.BadArgument("a command bar named " + name + " exists");
            var bar = new StandInCommandBar(name);
            myBars.Add(bar);
            return bar;
        }

        /// <summary>Number of bars.</summary>
        public int Count { get { return myBars.Count; } }

        /// <summary>A bar by 1-based position or by name.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                StandInCommandBar bar;
                if (Index is string name)
                    bar = _Find(name);
                else
                {
                    int i = Convert.ToInt32(Index);
                    bar = i >= 1 && i <= myBars.Count ? myBars[i - 1] : null;
                }
                if (bar == null)
                    throw StandInArgs.BadArgument("no command bar " + Index);
                return bar;
            }
        }

        /// <summary>Enumerates the bars.</summary>
        public IEnumerator GetEnumerator()
        {
            return myBars.ToArray().GetEnumerator();
        }

        private StandInCommandBar _Find(string name)
        {
            return myBars.Find(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A toolbar; new bars are invisible.</summary>
    public class StandInCommandBar : CommandBar
    {
        /// <summary>A bar of the given name.</summary>
        public StandInCommandBar(string name)
        {
            Name = name;
        }

        /// <summary>The bar's name.</summary>
        public string Name { get; set; }
        /// <summary>Whether the bar is shown.</summary>
        public bool Visible { get; set; }
        /// <summary>The controls on the bar.</summary>
        public CommandBarControls Controls { get; } = new StandInCommandBarControls();
    }

    /// <summary>The controls of a bar or pop-up.</summary>
    public class StandInCommandBarControls : CommandBarControls
    {
        private readonly List<StandInCommandBarControl> myControls = new List<StandInCommandBarControl>();

        /// <summary>
        /// Adds a button (Type missing or msoControlButton), a combo box (msoControlEdit,
        /// msoControlDropdown, msoControlComboBox) or a pop-up (msoControlPopup), before the 1-based
        /// position Before or at the end; a string Parameter becomes the control's Parameter.
        /// </summary>
        public CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary)
        {
            MsoControlType type = StandInArgs.IsMissing(Type) ? MsoControlType.msoControlButton : (MsoControlType)Convert.ToInt32(Type);
            StandInCommandBarControl control;
            switch (type)
            {
                case MsoControlType.msoControlButton:
                    control = new StandInCommandBarButton();
                    break;
                case MsoControlType.msoControlEdit:
                case MsoControlType.msoControlDropdown:
                case MsoControlType.msoControlComboBox:
                    control = new StandInCommandBarComboBox(type);
                    break;
                case MsoControlType.msoControlPopup:
                    control = new StandInCommandBarPopup();
                    break;
                default:
                    throw StandInArgs.BadArgument("control type " + type);
            }
            if (Parameter is string parameter)
                control.Parameter = parameter;
            int at = StandInArgs.IsMissing(Before) ? myControls.Count : Convert.ToInt32(Before) - 1;
            if (at < 0 || at > myControls.Count)
                throw StandInArgs.BadArgument("Before " + Before);
            myControls.Insert(at, control);
            control.myOwner = this;
            return control;
        }

        /// <summary>Number of controls.</summary>
        public int Count { get { return myControls.Count; } }

        /// <summary>A control by 1-based position.</summary>
        public CommandBarControl this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > myControls.Count)
                    throw StandInArgs.BadArgument("no control " + Index);
                return myControls[i - 1];
            }
        }

        /// <summary>Enumerates the controls.</summary>
        public IEnumerator GetEnumerator()
        {
            return myControls.ToArray().GetEnumerator();
        }

        internal void Remove(StandInCommandBarControl control)
        {
            myControls.Remove(control);
        }
    }

    /// <summary>What every command bar control has.</summary>
    public abstract class StandInCommandBarControl : CommandBarControl
    {
        internal StandInCommandBarControls myOwner;

        /// <summary>A control of the given kind, enabled and visible.</summary>
        protected StandInCommandBarControl(MsoControlType type)
        {
            Type = type;
        }

        /// <summary>The text shown.</summary>
        public string Caption { get; set; } = "";
        /// <summary>Whether the user can use the control.</summary>
        public bool Enabled { get; set; } = true;
        /// <summary>Free text for the add-in.</summary>
        public string Parameter { get; set; } = "";
        /// <summary>Free text identifying the control.</summary>
        public string Tag { get; set; } = "";
        /// <summary>The tooltip.</summary>
        public string TooltipText { get; set; } = "";
        /// <summary>The kind of control.</summary>
        public MsoControlType Type { get; }
        /// <summary>Whether the control is shown.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Removes the control from the controls it is on.</summary>
        public void Delete([Optional] object Temporary)
        {
            if (myOwner != null)
            {
                myOwner.Remove(this);
                myOwner = null;
            }
        }
    }

    /// <summary>A button; the host clicks it with <see cref="Execute"/>.</summary>
    public class StandInCommandBarButton : StandInCommandBarControl, CommandBarButton
    {
        /// <summary>A new button.</summary>
        public StandInCommandBarButton()
            : base(MsoControlType.msoControlButton)
        {
        }

        /// <summary>Whether image, caption or both are shown.</summary>
        public MsoButtonStyle Style { get; set; } = MsoButtonStyle.msoButtonAutomatic;

        /// <summary>Raised when the button is clicked.</summary>
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Clicks the button: raises Click unless the button is disabled.</summary>
        public void Execute()
        {
            if (!Enabled)
                return;
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }

    /// <summary>A text box, drop-down list or combo box; the host picks an item with <see cref="Choose"/>.</summary>
    public class StandInCommandBarComboBox : StandInCommandBarControl, CommandBarComboBox
    {
        private readonly List<string> myItems = new List<string>();
        private int myListIndex;
        private string myText = "";

        /// <summary>A box of kind msoControlEdit, msoControlDropdown or msoControlComboBox.</summary>
        public StandInCommandBarComboBox(MsoControlType type)
            : base(type)
        {
        }

        /// <summary>Raised when the host picks an item.</summary>
        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        /// <summary>Adds an item at the 1-based Index or at the end.</summary>
        public void AddItem(string Text, [Optional] object Index)
        {
            int at = StandInArgs.IsMissing(Index) ? myItems.Count : Convert.ToInt32(Index) - 1;
            if (at < 0 || at > myItems.Count)
                throw StandInArgs.BadArgument("Index " + Index);
            myItems.Insert(at, Text);
            if (myListIndex > at)
                myListIndex++;
        }

        /// <summary>Removes all items and the selection.</summary>
        public void Clear()
        {
            myItems.Clear();
            myListIndex = 0;
            myText = "";
        }

        /// <summary>The item at a 1-based position.</summary>
        public string get_List(int Index)
        {
            _CheckIndex(Index);
            return myItems[Index - 1];
        }

        /// <summary>Replaces the item at a 1-based position.</summary>
        public void set_List(int Index, string pbstrItem)
        {
            _CheckIndex(Index);
            myItems[Index - 1] = pbstrItem;
            if (myListIndex == Index)
                myText = pbstrItem;
        }

        /// <summary>Number of items.</summary>
        public int ListCount { get { return myItems.Count; } }

        /// <summary>1-based position of the selected item, 0 for none; setting it sets Text.</summary>
        public int ListIndex
        {
            get { return myListIndex; }
            set
            {
                if (value != 0)
                    _CheckIndex(value);
                myListIndex = value;
                myText = value == 0 ? "" : myItems[value - 1];
            }
        }

        /// <summary>The text in the box; setting it selects the item with that text, if any.</summary>
        public string Text
        {
            get { return myText; }
            set
            {
                myText = value ?? "";
                myListIndex = myItems.IndexOf(myText) + 1;
            }
        }

        /// <summary>Picks the item at a 1-based position as the user would, raising Change; does nothing when disabled.</summary>
        public void Choose(int index)
        {
            if (!Enabled)
                return;
            ListIndex = index;
            Change?.Invoke(this);
        }

        private void _CheckIndex(int index)
        {
            if (index < 1 || index > myItems.Count)
                throw StandInArgs.BadArgument("list index " + index);
        }
    }

    /// <summary>A pop-up menu holding its own controls.</summary>
    public class StandInCommandBarPopup : StandInCommandBarControl, CommandBarPopup
    {
        /// <summary>A new, empty pop-up.</summary>
        public StandInCommandBarPopup()
            : base(MsoControlType.msoControlPopup)
        {
        }

        /// <summary>The controls in the menu.</summary>
        public CommandBarControls Controls { get; } = new StandInCommandBarControls();
    }
}
