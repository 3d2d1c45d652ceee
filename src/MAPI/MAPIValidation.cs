/*
 * Static checks on Outlook COM results: an explorer probe that turns any exception into false, and
 * one COMException listing every failed name from SetProperties.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace AddinImpl.MAPI

{
    public class MAPIValidation
    {
        private MAPIValidation()
        {
        }

        public static bool IsValidExplorer(Outlook.Explorer explorer)
        {
            try
            {
                // Any exception while reading CurrentFolder or Selection counts as not valid, the
                // same as a null explorer.
                return explorer != null && explorer.CurrentFolder != null && explorer.Selection != null;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static void ThrowOnErrorsFromSetProperties(string[] propNames, object[] errors)
        {
            if (errors == null || errors.Length == 0)
                return;

            string error = String.Empty;
            // errors is matched to propNames by index, and null entries mean success; it throws
            // only when an entry holds an error.
            for (int i = 0; i < errors.Length; i++)
            {
                if (errors[i] != null)
                    error += propNames[i] + " error:" + errors[i].ToString() + Environment.NewLine;
            }

            // With names A and B and errors null and E, the message is "B error:" followed by E
            // and a newline.
            if (error.Length > 0)
                throw new COMException(error);
        }
    }
}
