/*
 * Writes log messages to an optional file and mirrors them on a shared animated tray icon. Errors
 * can also be shown as balloon tips or message boxes. The tray icon is a static shared by all
 * callers. Adding and removing processing sources, and freeing the icon, are serialized by one
 * lock. The log file path and the message-box option are read from application settings on every
 * use.
 */
using System;

using AddinImpl.UI;
using AddinImpl.Utils;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl
{
    public static class Logger
    {
        /// <summary>
        /// Null before AllocTrayIcon and after FreeTrayIcon; while it is null, tray updates are
        /// skipped.
        /// </summary>
        static TrayIconAnimate ourTrayIcon;
        static readonly object ourTrayIconLock = new object();
        public static string ourLogFile
        {
            get
            {
                return Properties.Settings.Default.LogFile;
            }
        }
        public static bool ourShowError
        {
            get
            {
                return Properties.Settings.Default.ShowMessageBox;
            }
        }

        /// <summary>
        /// Only the first call creates the icon, and later calls keep the existing icon and its
        /// menu.
        /// </summary>
        public static void AllocTrayIcon(System.Windows.Forms.ContextMenu menu)
        {
            if (ourTrayIcon == null)
            {
                ourTrayIcon = new TrayIconAnimate(false);
                ourTrayIcon.BalloonTipTitle = "DVBLink for Outlook";
                ourTrayIcon.ContextMenu = menu;
            }
        }

        public static void AddProcessingSrc(Guid srcID)
        {
            // The tray icon is checked under the lock, so these calls from other threads are
            // serialized with FreeTrayIcon. Log does not take this lock.
            lock (ourTrayIconLock)
            {
                if (ourTrayIcon != null)
                {
                    ourTrayIcon.AddProcessingSrc(srcID);
                }
            }
        }

        public static void RemoveProcessingSrc(Guid srcID)
        {
            lock (ourTrayIconLock)
            {
                if (ourTrayIcon != null)
                {
                    ourTrayIcon.RemoveProcessingSrc(srcID);
                }
            }
        }
        public static void FreeTrayIcon()
        {
            lock (ourTrayIconLock)
            {
                if (ourTrayIcon != null)
                {
                    // The icon is hidden before it is disposed, so it is removed from the
                    // notification area.
                    ourTrayIcon.Visible = false;
                    ourTrayIcon.Dispose();
                    ourTrayIcon = null;
                }
            }
        }
        public static void LogError(string errortext)
        {
            Log(errortext, LogMessageType.Error);
        }
        public static void Log(Exception e, string extra="")
        {
            // With an inner exception both messages are logged, followed by the source, the extra
            // text and the stack trace. Only one level of nesting is included.
            if (e.InnerException != null)
            {
                Log(e.Message + "(" + e.InnerException.Message + ")[" + e.Source + "]" + extra + "-Trace:" + e.StackTrace, LogMessageType.Error);
                return;
            }
            Log(e.Message + "[" + e.Source + "]" + extra + "-Trace:" + e.StackTrace, LogMessageType.Error);
        }

        public static void LogInfo(string msg, bool forceBalloonTip = false)
        {
            Log(msg, LogMessageType.Info, forceBalloonTip);
        }

        public static void Log(string message, LogMessageType logType, bool forceBalloonTip=false)
        {
            // Set only while the log file is written, so that only its failure drops the file.
            string logFile = null;
            try
            {
                if (!string.IsNullOrEmpty(ourLogFile))
                {
                    logFile = ourLogFile;
                    System.IO.File.AppendAllText(logFile, System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + ": [" + logType.ToString() + "] " + message + Environment.NewLine);
                    logFile = null;
                }

                if (ourTrayIcon != null)
                {
                    ourTrayIcon.Text = message;
                    // Adds one to the numeric value of the message type and casts the result to
                    // ToolTipIcon.
                    ourTrayIcon.BalloonTipIcon = (System.Windows.Forms.ToolTipIcon)(logType + 1);

                    ourTrayIcon.Text = message;
                    ourTrayIcon.BalloonTipText = message;

                    // The first message after allocation only makes the icon visible. Once it is
                    // visible, errors also show a ten-second balloon.
                    if (!ourTrayIcon.Visible)
                    {
                        ourTrayIcon.Visible = true;
                    }
                    else
                    {
                        if (logType == LogMessageType.Error)
                        {
                            ourTrayIcon.ShowBalloonTip(10*1000);
                        }
                    }
                    // A forced or globally enabled balloon shows for two seconds, in addition to
                    // any error balloon.
                    if (forceBalloonTip || TrayIconAnimate.ShowBalloon)
                    {
                        ourTrayIcon.ShowBalloonTip(2*1000);
                    }
                }

                // Message boxes for errors are shown only when the ShowMessageBox setting is on.
                if (ourShowError && logType == LogMessageType.Error)
                {
                    AddInMessageBox.ShowError(message);
                }
            }
            catch (Exception e)
            {
                // When writing the file fails, the log file setting is cleared and saved, so later
                // messages skip the file and do not raise this same error again.
                string errormsg = string.IsNullOrEmpty(logFile) ? "Error during log processing:" + e.Message : "Can't write to log file:" + logFile+ " Error:"+e.Message;
                if (!string.IsNullOrEmpty(logFile))
                {
                    Properties.Settings.Default.LogFile = "";
                    Properties.Settings.Default.Save();
                }
                // Logging failures are always shown in a message box, whatever the ShowMessageBox
                // setting.
                AddInMessageBox.ShowError(errormsg);
            }
        }
    }
}
