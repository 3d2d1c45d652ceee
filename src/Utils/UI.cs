/*
 * Windows Forms helpers for Office hosting. OfficeWin32Window looks up a top-level window with
 * FindWindow by a fixed class name and an optional caption, and AddInMessageBox passes it as owner
 * to every message box it shows under one caption. PictureConvertor subclasses AxHost only to
 * reach its protected static conversions between Image and IPictureDisp.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using stdole;
using DVBLink_for_Outlook.Properties;

namespace AddinImpl.Utils
{

    public class OfficeWin32Window : IWin32Window
    {
        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        public IntPtr Handle
        {
            get { return myWindowHandle; }
        }

        private IntPtr myWindowHandle = IntPtr.Zero;

        public OfficeWin32Window(Object windowObject)
        {
            String title = null;
            // Now the Object can be Outlook.Inspector, Explorer or Window type
            if (windowObject != null)
            {
                // Late-bound read of Caption, since the accepted window objects share no common
                // type here.
                title = windowObject.GetType().InvokeMember("Caption",
                    System.Reflection.BindingFlags.GetProperty, null, windowObject, null).ToString();
            }
            // A null title matches any caption, so the first window of the class is used; Handle
            // stays zero when nothing matches.
            myWindowHandle = OfficeWin32Window.FindWindow("rctrl_renwnd32\0", title);
        }
    }

    public static class AddInMessageBox
    {
        public static string ourCaption;
        public static string Caption
        {
            get 
            {
                // Default applied on first read unless the public field was set earlier.
                if (ourCaption == null)
                {
                    ourCaption = "DVBLink for Outlook";
                }
                return ourCaption; 
            }
            
        }

        public static void ShowError(String errorMessage)
        {
            // A null object means the owner is found by window class alone.
            MessageBox.Show(new OfficeWin32Window(null),
                errorMessage,
                Caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        public static void ShowWarning(String warningMessage)
        {
            MessageBox.Show(new OfficeWin32Window(null),
                warningMessage,
                Caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);
        }

        public static void ShowInfo(String infoMessage)
        {
            MessageBox.Show(new OfficeWin32Window(null),
                infoMessage,
                Caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        public static DialogResult ShowYesNo(String infoMessage)
        {
            return MessageBox.Show(new OfficeWin32Window(null),
                infoMessage,
                Caption,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Information);
        }
    }

    class PictureConvertor : AxHost
    {
        /// <summary>
        /// Private: no instance is ever made.
        /// </summary>
        private PictureConvertor()
            : base(String.Empty)
        {
        }

        public static IPictureDisp ImageToPictureDisp(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }

        public static IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
        {
            return ImageToPictureDisp(icon.ToBitmap());
        }

        public static Image PictureDispToImage(IPictureDisp picture)
        {
            return GetPictureFromIPicture(picture);
        }


    }
}
