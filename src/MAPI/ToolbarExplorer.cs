/*
 * Builds and drives command-bar toolbars for one Outlook explorer from ribbon XML obtained from
 * the handler. CreateToolbar parses the XML into toolbar definitions, then finds or adds a bar for
 * each and creates the controls of its groups. It then calls InvalidateControl(null), which pulls
 * visibility, enabled state, captions and combo selections from ThisAddIn.Handler. Each control's
 * Tag holds its definition ID and its Parameter holds this wrapper's ID, which IsMyControl checks
 * so the event methods act only on this wrapper's controls. The four list and dictionary fields
 * hold the state that creation and refresh share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Core;
using AddinImpl.XMLDef;
using stdole;
using AddinImpl;
using DVBLink_for_Outlook;

namespace AddinImpl.MAPI
{
    public partial class ToolbarExplorer : ExplorerWrapper
                                 
    {
        /// <summary>
        /// Holds every control CreateControl created, including the sub-buttons of split buttons.
        /// InvalidateControl walks this list.
        /// </summary>
        List<CommandBarControl>  myControls = new List<CommandBarControl>();
        /// <summary>
        /// Keys are a control's tag followed by a list index, and values are item IDs.
        /// OnComboChanged reads it to report a selection, and InvalidateControl reads it to restore
        /// one.
        /// </summary>
        Dictionary<string, string> myDropDownItemIndex2ID = new Dictionary<string, string>();
        /// <summary>
        /// Holds IDs of controls whose caption is re-read from the handler on each refresh.
        /// CreateControl adds definitions that have an empty label and LabelDynamic set.
        /// </summary>
        List<string> myDynamicLabelIDs = new List<string>();
        /// <summary>
        /// Holds bars found or created by GetToolbar, cached so a later request for the same label
        /// reuses the bar and InvalidateToolbars can update visibility.
        /// </summary>
        List<CommandBar> myToolbars = new List<CommandBar>();

        

        public ToolbarExplorer(Microsoft.Office.Interop.Outlook.Explorer outlookExplorer)
            : base(outlookExplorer)
        {

        }

        /// <summary>
        /// A null or empty id also refreshes toolbar visibility. A null id then refreshes every
        /// control. An empty id matches only controls whose Tag is the empty string.
        /// </summary>
        public void InvalidateControl(string id)
        {
            if (string.IsNullOrEmpty(id))
                InvalidateToolbars(id);
            if (myControls != null)
            {
                foreach (CommandBarControl ctrl in myControls)
                {
                    if (id == null || ctrl.Tag == id)
                    {
                        if (ctrl is CommandBarPopup)
                        {
                            // Popups from split buttons are simply enabled. Their sub-buttons sit
                            // in myControls too and are refreshed on their own passes through the
                            // loop.
                            ctrl.Enabled = true;
                        }
                        else
                        {
                            var barCtrl = new ToolbarCommandControl(ctrl, Explorer);
                            ctrl.Enabled = ThisAddIn.Handler.IsControlEnabled(barCtrl);
                            // Only controls recorded as dynamic get a new caption here; static
                            // captions set at creation are left alone.
                            if (myDynamicLabelIDs.Contains(ctrl.Tag))
                            {
                                ctrl.Caption = ThisAddIn.Handler.OnGetControlLabel(barCtrl);
                            }
                            // Selection is synced only for enabled controls, so a disabled combo
                            // keeps its current ListIndex.
                            if (ctrl.Enabled)
                            {
                                if ((ctrl.Type == MsoControlType.msoControlComboBox) ||
                                        (ctrl.Type == MsoControlType.msoControlDropdown))
                                {
                                    CommandBarComboBox combo = ctrl as CommandBarComboBox;
                                    if (combo != null)
                                    {
                                        string selectedID = ThisAddIn.Handler.OnGetSelectedItemID(barCtrl);
                                        // If no entry matches, the index ends as 0: a failed
                                        // TryParse writes 0 and does not break, and success breaks
                                        // right away.
                                        int fItemIndex = 0;
                                        foreach (KeyValuePair<string, string> item in myDropDownItemIndex2ID)
                                        {
                                            // Only this control's keys count: the tag prefix is
                                            // stripped to recover the index, for example "chan3"
                                            // becomes 3.
                                            if (item.Value == selectedID && item.Key.StartsWith(ctrl.Tag)
                                                && int.TryParse(item.Key.Substring(ctrl.Tag.Length), out fItemIndex))
                                            {
                                                break;
                                            }
                                        }
                                        // Indices from 0 up to and including ListCount are
                                        // applied. With 5 items, for example, index 5 is set but 6
                                        // is skipped.
                                        if ((fItemIndex <= combo.ListCount) && fItemIndex > -1)
                                        {
                                            combo.ListIndex = fItemIndex;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached bar whose Name equals the definition's label, or null when it is not
        /// cached or the lookup throws.
        /// </summary>
        CommandBar GetMyToolbar(ToolBarDefinition bar)
        {
            try
            {
                return myToolbars.Find( t => t.Name == bar.Label);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Sets each cached bar's visibility from the handler's IsRibbonVisible, passing the bar
        /// wrapped so its ID is the bar's Name.
        /// </summary>
        public void InvalidateToolbars(string id)
        {
            foreach (CommandBar bar in myToolbars)
            {
                bar.Visible = ThisAddIn.Handler.IsRibbonVisible(new ToolbarCommandControl(bar, Explorer));
            }
        }

        /// <summary>
        /// Searches this wrapper's cache first, then the explorer's existing bars by name, and
        /// otherwise adds a new non-menu, non-temporary bar at the top. Any exception is logged and
        /// gives null, and CreateToolbar then skips that definition.
        /// </summary>
        public CommandBar GetToolbar(ToolBarDefinition bar)
        {
            try
            {
                Logger.LogInfo("GetToolbar:" + bar.Label);
                CommandBar thebar = GetMyToolbar(bar);
                if (thebar != null)
                    return thebar;
                CommandBars Bars = Explorer.CommandBars;
                foreach (CommandBar cbar in Bars)
                {
                    if (cbar.Name == bar.Label)
                    {
                        thebar = cbar;
                        break;
                    }
                }
                if (thebar == null)
                {
                    Logger.LogInfo("Creating bar:" + bar.Label);
                    thebar = Bars.Add(bar.Label, MsoBarPosition.msoBarTop, false, false);
                    thebar.Visible = true;
                }
                // Whether found or created, the bar is cached so later lookups and
                // InvalidateToolbars see it.
                myToolbars.Add(thebar);
                return thebar;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            return null;
        }



        /// <summary>
        /// Scans the top-level controls of every bar on the explorer for a matching Tag, and the
        /// first match ends the search. A match of another control type is deleted and null
        /// returned, so the caller creates a fresh control. Errors are logged and also give null.
        /// </summary>
        public Office.CommandBarControl FindControl(string controlID, MsoControlType controlType)
        {
            try
            {
                Logger.LogInfo("FindControl:" + controlID);
                CommandBars Bars = Explorer.CommandBars;

                foreach (CommandBar bar in Bars)
                {
                    foreach (CommandBarControl ctrl in bar.Controls)
                    {
                        if (ctrl.Tag == controlID)
                        {
                            if (ctrl.Type != controlType)
                            {
                                Logger.LogInfo("Delete:" + controlID);
                                ctrl.Delete(System.Type.Missing);
                                return null;
                            }
                            return ctrl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
           
            return null;
        }

        public void CreateControls(CommandBar toolbar, IEnumerable<GroupDefinition> groups)
        {
            // Flattens the controls of all groups into one sequence. Null definitions are skipped,
            // and a failure on one control is logged without stopping the rest.
            IEnumerable<ControlDefinition> allControls = groups.SelectMany((g) => { return g.Controls; });
            foreach (ControlDefinition c in allControls)
            {
                try
                {

                    if (c != null)
                        CreateControl(toolbar.Controls, c);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            
        }

        /// <summary>
        /// Picks a creator by the definition's runtime type; an unrecognized type returns before
        /// anything is recorded. The new control joins myControls before its properties are set, so
        /// it is tracked even if setting them throws.
        /// </summary>
        public void CreateControl(CommandBarControls toolbar, ControlDefinition def)
        {
            try
            {
                CommandBarControl ctrl;
               
                if (def is ButtonDefinition)
                    ctrl = CreateButton(toolbar, (ButtonDefinition)def);
                else
                    if (def is EditBoxDefinition)
                        ctrl = CreateEditBox(toolbar,  def);
                    else
                        if (def is ComboBoxDefinition)
                            ctrl = CreateComboBox(toolbar, (ComboBoxDefinition)def);
                        else
                            if (def is DropDownDefinition)
                                ctrl = CreateDropDown(toolbar, (DropDownDefinition)def);
                            else
                                if (def is SplitButtonDefinition)
                                    ctrl = CreateSplitButton(toolbar, (SplitButtonDefinition)def);
                                else
                                    return;
                myControls.Add(ctrl);
                string label = def.Label;
                // A null or empty label gives an empty caption. If the definition is LabelDynamic,
                // its ID is recorded once so refreshes fill the caption from the handler.
                if (string.IsNullOrEmpty(label))
                {
                    label = "";
                    if (!myDynamicLabelIDs.Contains(def.ID) && def.LabelDynamic)
                        myDynamicLabelIDs.Add(def.ID);
                }
                ctrl.Caption = label;
                ctrl.TooltipText = def.Screentip ?? "";
                // Stores this wrapper's ID so that IsMyControl accepts the control in event
                // handling.
                ctrl.Parameter = ID.ToString();
                // The definition ID placed in Tag is what FindControl, InvalidateControl and the
                // dropdown index keys match on.
                ctrl.Tag = def.ID;
            }
            catch (Exception ex)
            {
                Logger.Log(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Any existing popup with this ID on the explorer's bars is deleted first, so each call
        /// starts from a new, empty popup. A same-ID control of another type is deleted inside
        /// FindControl.
        /// </summary>
        private Office.CommandBarPopup CreateSplitButton(Office.CommandBarControls toolbar, SplitButtonDefinition def)
        {
            Logger.LogInfo("Find Split:" + def.ID);
            Office.CommandBarPopup splitBtn = (Office.CommandBarPopup)FindControl(def.ID, Office.MsoControlType.msoControlPopup);
            if (splitBtn != null)
            {
                splitBtn.Delete(System.Type.Missing);
                splitBtn = null;
            }
            Logger.LogInfo("Create Split :" + def.ID);
            splitBtn = (Office.CommandBarPopup)toolbar.Add(
                        Office.MsoControlType.msoControlPopup,
                        System.Type.Missing,
                        System.Type.Missing,
                        System.Type.Missing,
                        System.Type.Missing);

            try
            {
  
                // Items go through CreateControl into the popup's own control collection, so
                // sub-buttons are tracked, captioned and tagged like top-level controls.
                foreach(ButtonDefinition bd in def.Items)
                {
                    CreateControl(splitBtn.Controls, bd);
                }
                Logger.LogInfo("Create Split sub buttons OK:" + def.ID);
            }
            catch (Exception ex)
            {
                // A failure while adding items is logged, and the partly filled popup is still
                // returned and tracked.
                Logger.LogInfo(ex.Message + " [catch error Adding labels:" + def.ID + "]");
            }

            return splitBtn;
        }

        public void CreateToolbar()
        {	
			// Requests ribbon XML from the handler for the explorer ribbon ID; an empty result
			// makes the overload below throw.
			CreateToolbar(ThisAddIn.Handler.GetRibbonXML("Microsoft.Outlook.2007Explorer"));
		}
        
		public void CreateToolbar(string ribbonXML)
        {
			// Null or empty XML throws ArgumentNullException, and ToolbarDictionary.Wrap does not
			// catch it.
			if (string.IsNullOrEmpty(ribbonXML)) {
				throw new ArgumentNullException("ribbonXML");
			}
            RibbonDefinition def = new RibbonDefinition(ribbonXML);
            foreach(ToolBarDefinition bar in def.Toolbars)
            {
                CommandBar toolbar = GetToolbar(bar);
                if (toolbar != null)
                {
                    CreateControls(toolbar, bar.Groups);
                }
            }
            // Creation sets only caption, tooltip, parameter and tag, so a full refresh follows to
            // apply visibility, enabled state, dynamic captions and selections.
            InvalidateControl(null);
        }


        public IPictureDisp GetImage(string imageName)
        {
            return ThisAddIn.Handler.GetImage(imageName);
        }


        /// <summary>
        /// Compares the control's Parameter with this wrapper's ID as written by CreateControl.
        /// </summary>
        bool IsMyControl(CommandBarControl ctrl)
        {
            return ctrl.Parameter == ID.ToString();
        }

        void OnButtonClick(CommandBarButton ctrl, ref bool cancel)
        {
            if (IsMyControl(ctrl))
                ThisAddIn.Handler.OnButtonClick(new ToolbarCommandControl(ctrl, Explorer));
        }

        /// <summary>
        /// Only CommandBarComboBox controls are handled; their current Text is reported as edit-box
        /// text.
        /// </summary>
        void OnEditChange(Microsoft.Office.Core.CommandBarControl ctrl)
        {

            if (IsMyControl(ctrl))
            {
                if (ctrl is CommandBarComboBox)
                {
                    CommandBarComboBox box = ctrl as CommandBarComboBox;
                    ThisAddIn.Handler.OnEditBoxTextChanged(new ToolbarCommandControl(ctrl, Explorer), box.Text);
                }
            }
        }
        /// <summary>
        /// Same filter as OnEditChange, but the Text is reported as combo-box text.
        /// </summary>
        void OnComboChange(Microsoft.Office.Core.CommandBarControl ctrl)
        {
            if (IsMyControl(ctrl))
            {

                if (ctrl is CommandBarComboBox)
                {
                    CommandBarComboBox box = ctrl as CommandBarComboBox;
                    ThisAddIn.Handler.OnComboBoxTextChanged(new ToolbarCommandControl(ctrl, Explorer), box.Text);
                }
            }
        }

        void OnComboChanged(Microsoft.Office.Core.CommandBarControl ctrl)
        {
            if (IsMyControl(ctrl))
            {

                if (ctrl is CommandBarComboBox)
                {
                    CommandBarComboBox box = ctrl as CommandBarComboBox;

                    // The key is the tag followed by the new ListIndex, so tag "src" at index 2
                    // gives "src2". With no such key, no selection event is raised.
                    string key = ctrl.Tag + box.ListIndex.ToString();
                    if (myDropDownItemIndex2ID.ContainsKey(key))
                    {
                        ThisAddIn.Handler.OnComboBoxSelectionChanged(
                            new ToolbarCommandControl(ctrl, Explorer),
                            myDropDownItemIndex2ID[key],
                            box.ListIndex);
                    }
                }
            }
        
        }
    }
}
