// Stands in for Office's core interop assembly (office.dll, namespace Microsoft.Office.Core).
// Only the types and members the add-in uses, under their PIA names and signatures, declared as
// plain C# interfaces; OfficeStandIn (StandIn.cs) implements them.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>The ribbon of a window, handed to the add-in's onLoad callback.</summary>
    public interface IRibbonUI
    {
        /// <summary>Asks again for every callback value of every control of the add-in.</summary>
        void Invalidate();
        /// <summary>Asks again for the callback values of one control.</summary>
        void InvalidateControl(string ControlID);
    }

    /// <summary>The control a ribbon callback is made for.</summary>
    public interface IRibbonControl
    {
        /// <summary>The control's id in the ribbon XML.</summary>
        string Id { get; }
        /// <summary>The window (explorer or inspector) the ribbon belongs to.</summary>
        object Context { get; }
        /// <summary>The control's tag in the ribbon XML.</summary>
        string Tag { get; }
    }

    /// <summary>Implemented by an add-in that supplies ribbon XML.</summary>
    public interface IRibbonExtensibility
    {
        /// <summary>The ribbon XML for the ribbon of the given id.</summary>
        string GetCustomUI(string RibbonID);
    }

    /// <summary>Position of a command bar.</summary>
    public enum MsoBarPosition
    {
        /// <summary>Docked left.</summary>
        msoBarLeft = 0,
        /// <summary>Docked at the top.</summary>
        msoBarTop = 1,
        /// <summary>Docked right.</summary>
        msoBarRight = 2,
        /// <summary>Docked at the bottom.</summary>
        msoBarBottom = 3,
        /// <summary>Floating.</summary>
        msoBarFloating = 4,
        /// <summary>A shortcut menu.</summary>
        msoBarPopup = 5,
        /// <summary>The menu bar.</summary>
        msoBarMenuBar = 6,
    }

    /// <summary>Kind of a command bar control.</summary>
    public enum MsoControlType
    {
        /// <summary>A custom control.</summary>
        msoControlCustom = 0,
        /// <summary>A button.</summary>
        msoControlButton = 1,
        /// <summary>A text box.</summary>
        msoControlEdit = 2,
        /// <summary>A drop-down list.</summary>
        msoControlDropdown = 3,
        /// <summary>A combo box.</summary>
        msoControlComboBox = 4,
        /// <summary>A pop-up menu.</summary>
        msoControlPopup = 10,
    }

    /// <summary>How a command bar button shows itself.</summary>
    public enum MsoButtonStyle
    {
        /// <summary>Office's default.</summary>
        msoButtonAutomatic = 0,
        /// <summary>Image only.</summary>
        msoButtonIcon = 1,
        /// <summary>Text only.</summary>
        msoButtonCaption = 2,
        /// <summary>Image and text.</summary>
        msoButtonIconAndCaption = 3,
    }

    /// <summary>The collection of a window's command bars.</summary>
    public interface _CommandBars : IEnumerable
    {
        /// <summary>Adds a new, invisible command bar.</summary>
        CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary);
        /// <summary>Number of bars.</summary>
        int Count { get; }
        /// <summary>A bar by 1-based position or by name.</summary>
        CommandBar this[object Index] { get; }
    }

    /// <summary>The collection of a window's command bars (PIA coclass interface).</summary>
    public interface CommandBars : _CommandBars
    {
    }

    /// <summary>A toolbar or menu bar.</summary>
    public interface CommandBar
    {
        /// <summary>The bar's name.</summary>
        string Name { get; set; }
        /// <summary>Whether the bar is shown.</summary>
        bool Visible { get; set; }
        /// <summary>The controls on the bar.</summary>
        CommandBarControls Controls { get; }
    }

    /// <summary>The controls of a command bar or pop-up.</summary>
    public interface CommandBarControls : IEnumerable
    {
        /// <summary>Adds a control of the given <see cref="MsoControlType"/> (a button when missing).</summary>
        CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
        /// <summary>Number of controls.</summary>
        int Count { get; }
        /// <summary>A control by 1-based position.</summary>
        CommandBarControl this[object Index] { get; }
    }

    /// <summary>A control on a command bar.</summary>
    public interface CommandBarControl
    {
        /// <summary>The text shown.</summary>
        string Caption { get; set; }
        /// <summary>Removes the control from its bar.</summary>
        void Delete([Optional] object Temporary);
        /// <summary>Whether the user can use the control.</summary>
        bool Enabled { get; set; }
        /// <summary>Free text for the add-in.</summary>
        string Parameter { get; set; }
        /// <summary>Free text identifying the control.</summary>
        string Tag { get; set; }
        /// <summary>The tooltip.</summary>
        string TooltipText { get; set; }
        /// <summary>The kind of control.</summary>
        MsoControlType Type { get; }
        /// <summary>Whether the control is shown.</summary>
        bool Visible { get; set; }
    }

    /// <summary>Handler of a button's Click.</summary>
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>Events of a command bar button.</summary>
    public interface _CommandBarButtonEvents_Event
    {
        /// <summary>Raised when the user clicks the button.</summary>
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    /// <summary>A command bar button.</summary>
    public interface _CommandBarButton : CommandBarControl
    {
        /// <summary>Whether image, caption or both are shown.</summary>
        MsoButtonStyle Style { get; set; }
    }

    /// <summary>A command bar button (PIA coclass interface).</summary>
    public interface CommandBarButton : _CommandBarButton, _CommandBarButtonEvents_Event
    {
    }

    /// <summary>Handler of a combo box's Change.</summary>
    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    /// <summary>Events of a command bar combo box.</summary>
    public interface _CommandBarComboBoxEvents_Event
    {
        /// <summary>Raised when the user picks an item or enters text.</summary>
        event _CommandBarComboBoxEvents_ChangeEventHandler Change;
    }

    /// <summary>A command bar text box, drop-down list or combo box.</summary>
    public interface _CommandBarComboBox : CommandBarControl
    {
        /// <summary>Adds an item, at the 1-based Index or at the end.</summary>
        void AddItem(string Text, [Optional] object Index);
        /// <summary>Removes all items.</summary>
        void Clear();
        /// <summary>The item at a 1-based position (the PIA's indexed property List).</summary>
        string get_List(int Index);
        /// <summary>Replaces the item at a 1-based position.</summary>
        void set_List(int Index, string pbstrItem);
        /// <summary>Number of items.</summary>
        int ListCount { get; }
        /// <summary>1-based position of the selected item, 0 for none.</summary>
        int ListIndex { get; set; }
        /// <summary>The text in the box.</summary>
        string Text { get; set; }
    }

    /// <summary>A command bar combo box (PIA coclass interface).</summary>
    public interface CommandBarComboBox : _CommandBarComboBox, _CommandBarComboBoxEvents_Event
    {
    }

    /// <summary>A pop-up menu on a command bar.</summary>
    public interface CommandBarPopup : CommandBarControl
    {
        /// <summary>The controls in the menu.</summary>
        CommandBarControls Controls { get; }
    }
}
