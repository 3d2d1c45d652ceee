/*
 * Wraps a started media player process together with a temporary file, and tears both down on
 * Dispose. A hard dispose asks the process to close its main window, waits briefly and releases
 * it. A soft dispose only drops the reference and leaves the player running. Both kinds delete the
 * temporary file, and a static counter numbers the sessions for NextSessionName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.IO;
using System.Diagnostics;


namespace AddinImpl.WatchUI
{
    /// <summary>
    /// Handles Media Player services
    /// </summary>
    /// 
    public class Player : IDisposable
    {
        public static string NextSessionName
        {
            // Reads the counter without changing it: before any Player exists this gives
            // Session_0, and after the first constructor runs it gives Session_1.
            get {return "Session_" + ourNextSession.ToString(); }
        }

        public Player(Process proc, string tempFile)
        {
            ourNextSession++;
            PlayerProcess = proc;
            myTempFile = tempFile;
        }
        ~Player()
        {
            Dispose();
        }
        public void Dispose()
        {
            // The parameterless Dispose, which the finalizer also uses, is the hard one.
            Dispose(false);
        }
        public void Dispose(bool soft)
        {
            _Dispose(soft);
        }
        private void _Dispose(bool soft)
        {
            try
            {
                if (PlayerProcess != null)
                {
                    if (!soft)
                    {
                        PlayerProcess.Refresh();
                        if (!PlayerProcess.HasExited)
                        {
                            PlayerProcess.CloseMainWindow();
                            // Waits at most 100 ms for the window to close, then releases the
                            // process and pauses 500 ms before disposing it.
                            PlayerProcess.WaitForExit(100); 
                            PlayerProcess.Refresh();
                            PlayerProcess.Close();
                            Thread.Sleep(500);
                        }
                        PlayerProcess.Dispose();
                    }
                    PlayerProcess = null;
                }
                if (!string.IsNullOrEmpty(myTempFile))
                {
                    // Deleted on both soft and hard dispose; clearing the field keeps a second
                    // call from deleting again.
                    File.Delete(myTempFile);
                    myTempFile = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                // If an exception left the process reference set, it is still disposed here.
                if (PlayerProcess != null)
                {
                    PlayerProcess.Dispose();
                    PlayerProcess = null;
                }
                myTempFile = string.Empty;
            }
        }

        private static int ourNextSession = 0;

        private string myTempFile;
        public Process PlayerProcess;
    }
}
