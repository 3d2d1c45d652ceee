/*
 * Implements the Office ribbon extensibility interface by passing every ribbon request and
 * callback on to ThisAddIn.Handler. GetCustomUI returns ribbon XML only after
 * ThisAddIn.OnRibbonInit succeeds and a handler exists. OnRibbonLoad then keeps the ribbon object,
 * which InvalidateControl uses to refresh controls and Close releases. Each control callback wraps
 * the Office control in a new RibbonCommandControl before handing it to the handler.
 */
using AddinImpl;
using AddinImpl.MAPI;
using DVBLink_for_Outlook;
using Microsoft.Office.Core;
using System;
using System.Runtime.InteropServices;
namespace AddinImpl.MAPI.Extensibility
{
    [ComVisible(true)]
    public class RibbonAddin : IRibbonExtensibility, IDisposable
    {
        /// <summary>
        /// Set only in OnRibbonLoad, and only when a handler exists. It is null before load and
        /// after Close, and while null InvalidateControl does nothing.
        /// </summary>
        IRibbonUI myRibbonUI;


        public void InvalidateControl(string id)
        {
            if (myRibbonUI != null)
            {
                // A null id invalidates the whole ribbon, so Office re-queries every callback; any
                // other id refreshes only that control.
                if (id == null)
                    myRibbonUI.Invalidate();
                else
                    myRibbonUI.InvalidateControl(id);
            }
        }

        public void Close()
        {
            if (myRibbonUI != null)
            {
                // Releases the COM reference and clears the field, so a second Close or a later
                // Dispose skips the release.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(myRibbonUI);
                myRibbonUI = null;
            }
        }


        public void Dispose()
        {
            try
            {
                // Any exception from releasing the COM object is swallowed, so Dispose does not
                // throw.
                Close();
            }
            catch
            {
            }
        }

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {

            // When init fails or no handler is set, an empty string is returned instead of ribbon
            // XML.
            if (ThisAddIn.OnRibbonInit() && ThisAddIn.Handler != null)
                return ThisAddIn.Handler.GetRibbonXML(ribbonID);
            return "";
        }


        #endregion

        #region Ribbon Callbacks

        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            if (ThisAddIn.Handler != null)
            {
                // The ribbon is kept only when a handler is present, so without one later
                // InvalidateControl calls have nothing to act on.
                myRibbonUI = ribbonUI;
                ThisAddIn.Handler.OnRibbonLoad(ribbonUI);
            }
        }

        public stdole.IPictureDisp OnLoadImage(string imageName)
        {
            // This callback and the ones below use Handler without a null check, so they rely on
            // it being set.
            return ThisAddIn.Handler.GetImage(imageName);
        }

        public void OnButtonClick(IRibbonControl control)
        {
            ThisAddIn.Handler.OnButtonClick(new RibbonCommandControl(control));
        }

        public void OnComboBoxSelectionChanged(IRibbonControl control, string id, int index)
        {
            ThisAddIn.Handler.OnComboBoxSelectionChanged(new RibbonCommandControl(control), id, index);
        }

        public string OnGetSelectedItemID(IRibbonControl control)
        {
            return ThisAddIn.Handler.OnGetSelectedItemID(new RibbonCommandControl(control));
        }

        public string OnGetControlLabel(IRibbonControl control)
        {
            return ThisAddIn.Handler.OnGetControlLabel(new RibbonCommandControl(control));
        }

        public bool IsRibbonVisible(IRibbonControl control)
        {
            return ThisAddIn.Handler.IsRibbonVisible(new RibbonCommandControl(control));
        }

        public string OnGetItemLabel(IRibbonControl control, int index)
        {
            return ThisAddIn.Handler.OnGetItemLabel(new RibbonCommandControl(control), index);
        }

        public string OnGetItemID(IRibbonControl control, int index)
        {
            return ThisAddIn.Handler.OnGetItemID(new RibbonCommandControl(control), index);
        }

        public int OnGetItemCount(IRibbonControl control)
        {
            return ThisAddIn.Handler.OnGetItemCount(new RibbonCommandControl(control));
        }

        public void OnComboBoxTextChanged(IRibbonControl control, string text)
        {
            ThisAddIn.Handler.OnComboBoxTextChanged(new RibbonCommandControl(control), text);
        }

        public void OnEditBoxTextChanged(IRibbonControl control, string text)
        {
            ThisAddIn.Handler.OnEditBoxTextChanged(new RibbonCommandControl(control), text);
        }

        public bool IsControlEnabled(IRibbonControl control)
        {
            return ThisAddIn.Handler.IsControlEnabled(new RibbonCommandControl(control));
        }

        #endregion
    }
}
