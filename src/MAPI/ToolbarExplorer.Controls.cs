using System;
using System.Collections.Generic;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Core;
using AddinImpl.XMLDef;

namespace AddinImpl.MAPI
{
    /// <summary>
    /// The control factories of <see cref="ToolbarExplorer"/>: each finds the control of its type on
    /// the explorer's bars (FindControl deletes one of another type) or adds it, sets it up from its
    /// definition and attaches the event handler.
    /// </summary>
    public partial class ToolbarExplorer
    {
        /// <summary>
        /// A caption-only button (ribbon images cannot be shown on a command bar) whose Click runs
        /// OnButtonClick.
        /// </summary>
        private CommandBarControl CreateButton(CommandBarControls toolbar, ButtonDefinition def)
        {
            CommandBarButton button = (CommandBarButton)FindOrAddControl(toolbar, def, MsoControlType.msoControlButton);
            button.Style = MsoButtonStyle.msoButtonCaption;
            button.Caption = def.Label ?? "";
            button.Click += new _CommandBarButtonEvents_ClickEventHandler(OnButtonClick);
            return button;
        }

        /// <summary>
        /// A text box whose Change passes its text to OnEditChange.
        /// </summary>
        private CommandBarControl CreateEditBox(CommandBarControls toolbar, ControlDefinition def)
        {
            CommandBarComboBox edit = (CommandBarComboBox)FindOrAddControl(toolbar, def, MsoControlType.msoControlEdit);
            edit.Change += new _CommandBarComboBoxEvents_ChangeEventHandler(OnEditChange);
            return edit;
        }

        /// <summary>
        /// A combo box with the definition's items, whose Change passes its text to OnComboChange.
        /// </summary>
        private CommandBarControl CreateComboBox(CommandBarControls toolbar, ComboBoxDefinition def)
        {
            CommandBarComboBox combo = (CommandBarComboBox)FindOrAddControl(toolbar, def, MsoControlType.msoControlComboBox);
            AddItems(combo, def.ID, def.Items);
            combo.Change += new _CommandBarComboBoxEvents_ChangeEventHandler(OnComboChange);
            return combo;
        }

        /// <summary>
        /// A drop-down list with the definition's items, whose Change passes the chosen item's id to
        /// OnComboChanged.
        /// </summary>
        private CommandBarControl CreateDropDown(CommandBarControls toolbar, DropDownDefinition def)
        {
            CommandBarComboBox dropDown = (CommandBarComboBox)FindOrAddControl(toolbar, def, MsoControlType.msoControlDropdown);
            AddItems(dropDown, def.ID, def.Items);
            dropDown.Change += new _CommandBarComboBoxEvents_ChangeEventHandler(OnComboChanged);
            return dropDown;
        }

        /// <summary>
        /// The control with the definition's id found on the explorer's bars, or a new one of the
        /// given type added to <paramref name="toolbar"/>.
        /// </summary>
        private CommandBarControl FindOrAddControl(CommandBarControls toolbar, ControlDefinition def, MsoControlType controlType)
        {
            CommandBarControl ctrl = FindControl(def.ID, controlType);
            if (ctrl == null)
            {
                Logger.LogInfo("Create:" + def.ID);
                ctrl = toolbar.Add(
                            controlType,
                            System.Type.Missing,
                            System.Type.Missing,
                            System.Type.Missing,
                            System.Type.Missing);
            }
            return ctrl;
        }

        /// <summary>
        /// Fills the list (an existing control keeps its items) and records each item's id under
        /// the control's tag and the item's 1-based list index, as InvalidateControl and
        /// OnComboChanged read it: tag "ddOnlyNew" and the second item give key "ddOnlyNew2".
        /// </summary>
        private void AddItems(CommandBarComboBox combo, string tag, IEnumerable<ItemElementDefinition> items)
        {
            bool fill = combo.ListCount == 0;
            int index = 0;
            foreach (ItemElementDefinition item in items)
            {
                index++;
                if (fill)
                {
                    combo.AddItem(item.Label ?? "", System.Type.Missing);
                }
                myDropDownItemIndex2ID[tag + index.ToString()] = item.ID;
            }
        }
    }
}
