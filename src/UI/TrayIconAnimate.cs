/*
 * Animates a tray NotifyIcon through a static icon list shared by all instances while at least one
 * processing source, identified by a Guid, is registered. Setting Visible to true starts a 100 ms
 * Windows Forms timer unless the instance was built with blockTimer. Each tick either advances the
 * ping-pong frame and refills the idle countdown, or, with no sources left, counts down and
 * finally stops the timer and hides the icon. Balloon, menu and text members forward to the
 * NotifyIcon and do nothing once Dispose has released it; Dispose also clears the shared icon list
 * and the source list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AddinImpl.Utils;
using DVBLink_for_Outlook;
using DVBLink_for_Outlook.Properties;
using System.Timers;
using System.Windows.Forms;

namespace AddinImpl.UI
{
    public class TrayIconAnimate : IDisposable
    {
        #region Members
        private const Int32 ourCloseDelay = 10; //stops animate after about 10*100ms = 1 second of no processing
        /// <summary>
        /// Position in ourIconsList of the frame shown; reset to 0 when the animation stops.
        /// </summary>
        private Int32 myIconindex;
        private Int32 myDirection;
        /// <summary>
        /// Idle ticks left before the icon is hidden; refilled to ourCloseDelay whenever a source
        /// is present or the animation starts.
        /// </summary>
        private Int32 myCloseDelay;
        private NotifyIcon TrayIcon { get; set; }
        private System.Windows.Forms.Timer myAnimateTimer;
        /// <summary>
        /// Registered sources, which may contain duplicates; it also serves as the lock object, and
        /// Dispose sets it to null, so the source methods must not be called after Dispose.
        /// </summary>
        private List<Guid> myProcessingSrc;
        /// <summary>
        /// Static and shared: assign it before constructing an instance to get an initial icon; any
        /// instance's Dispose sets it to null for all of them.
        /// </summary>
        public static IconList ourIconsList;

        /// <summary>
        /// When true, no timer is ever created or stopped here, so frames change only when Animate
        /// is called from outside.
        /// </summary>
        private Boolean myBlockTimer;
        #endregion Members

        #region Constructors
        public TrayIconAnimate(Boolean blockTimer)
        {
            myBlockTimer = blockTimer;
            myProcessingSrc = new List<Guid>();
            myIconindex = 0;
            myCloseDelay = ourCloseDelay;
            myDirection = 1; // 1 equals forwards, -1 equals backwards
            TrayIcon = new NotifyIcon();

            // Without a loaded list the icon stays unset until Animate finds frames.
            if (ourIconsList != null && ourIconsList.Count > 0)
            {
                TrayIcon.Icon = ourIconsList[myIconindex];
            }
        }

        /// <summary>
        /// The finalizer runs Dispose, which touches the tray icon and the shared icon list from
        /// the finalizer thread, unless Dispose has run already.
        /// </summary>
        ~TrayIconAnimate()
        {
            Dispose();
        }

        public static Boolean ShowBalloon
        {
            // Stored in the user settings; every set saves them immediately.
            get { return Settings.Default.ShowBalloon; }
            set
            {
                Settings.Default.ShowBalloon = value;
                Settings.Default.Save();
            }
        }

        public String BalloonTipTitle
        {
            get
            {
                if (TrayIcon != null)
                {
                    return TrayIcon.BalloonTipTitle;
                }
                return String.Empty;
            }
            set
            {
                if (TrayIcon != null)
                {
                    TrayIcon.BalloonTipTitle = value;
                }
            }
        }

        public ContextMenu ContextMenu
        {
            get
            {
                if (TrayIcon != null)
                {
                    return TrayIcon.ContextMenu;
                }
                return null;
            }
            set
            {
                if (TrayIcon != null)
                {
                    TrayIcon.ContextMenu = value;
                }
            }
        }

        public ToolTipIcon BalloonTipIcon
        {
            get
            {
                if (TrayIcon != null)
                {
                    return TrayIcon.BalloonTipIcon;
                }
                return ToolTipIcon.None;
            }
            set
            {
                if (TrayIcon != null)
                {
                    TrayIcon.BalloonTipIcon = value;
                }
            }
        }

        public void ShowBalloonTip(Int32 timeout)
        {
            if (TrayIcon != null)
            {
                TrayIcon.ShowBalloonTip(timeout);
            }
        }
        public String BalloonTipText
        {
            get
            {
                if (TrayIcon != null)
                {
                    return TrayIcon.BalloonTipText;
                }
                return null;
            }
            set
            {
                if (TrayIcon != null)
                {
                    TrayIcon.BalloonTipText = value;
                }
            }
        }

        public virtual void Dispose()
        {
            // Suppressed first so the finalizer does not run Dispose a second time.
            GC.SuppressFinalize(this);
            if (TrayIcon != null)
            {
                if (TrayIcon.ContextMenu != null)
                {
                    TrayIcon.ContextMenu.Dispose();
                    TrayIcon.ContextMenu = null;
                }
                TrayIcon.Dispose();
                TrayIcon = null;
            }

            if (ourIconsList != null)
            {
                ourIconsList = null;
            }

            // Stops the timer; the Animate(true) inside returns early because the icon list is
            // already null.
            StartStopAnimate(true);
            if (myProcessingSrc != null)
            {
                lock (myProcessingSrc)
                {
                    myProcessingSrc.Clear();
                }
                myProcessingSrc = null;
            }
        }


        #endregion Constructors

        #region Member accessibility

        public void AddProcessingSrc(Guid srcID)
        {
            lock (myProcessingSrc)
            {
                myProcessingSrc.Add(srcID);
            }
        }

        public Boolean HasProcessingSrc()
        {
            lock (myProcessingSrc)
            {
                return myProcessingSrc.Count > 0;
            }
        }

        public void RemoveProcessingSrc(Guid srcID)
        {
            _RemoveProcessingSrc(srcID);
        }

        private void _RemoveProcessingSrc(Guid srcID)
        {
            lock (myProcessingSrc)
            {
                // Scans from the end and removes only one match, so each Add is balanced by one
                // Remove; with [A, B, A], removing A leaves [A, B].
                for (Int32 c = myProcessingSrc.Count - 1; c >= 0; c--)
                {
                    if (srcID == myProcessingSrc[c])
                    {
                        myProcessingSrc.RemoveAt(c);
                        return;
                    }
                }
            }
        }
        #endregion Member accessibility

        #region Timer/Animation
        private void TrayIconAnimate_AnimateTimer(Object sender, EventArgs args)
        {
            ProcessAnimateTimer();
        }

        /// <summary>
        /// Runs on the UI thread that started the animation, as the tray icon is a UI object.
        /// </summary>
        private void ProcessAnimateTimer()
        {
            // Idle trace: after the last source goes, ticks lower myCloseDelay from 10 to 0, and
            // the eleventh idle tick stops and hides the icon, about 1.1 seconds later.
            if (!HasProcessingSrc())
            {
                if (myCloseDelay < 1)
                {
                    StartStopAnimate(true);
                    // Setting Visible to false calls StartStopAnimate(true) again, which finds the
                    // timer already dropped.
                    Visible = false;
                }
                else
                {
                    myCloseDelay--;
                }
            }
            else
            {
                // Any activity restarts the full countdown, so brief gaps between sources do not
                // hide the icon.
                if (myCloseDelay != ourCloseDelay)
                {
                    myCloseDelay = ourCloseDelay;
                }
                Animate();
            }
        }

        private void StartStopAnimate(Boolean stop = false)
        {
            if (stop)
            {
                // The handler is unhooked and the timer dropped so a later start builds a fresh
                // one; Animate(true) then shows frame 0.
                if (!myBlockTimer && myAnimateTimer != null)
                {
                    myAnimateTimer.Stop();
                    myAnimateTimer.Tick -= TrayIconAnimate_AnimateTimer;
                    myAnimateTimer = null;
                }
                Animate(true);
            }
            else
            {
                myCloseDelay = ourCloseDelay;
                // The null check keeps repeated starts from stacking a second timer.
                if (!myBlockTimer && myAnimateTimer == null)
                {
                    myAnimateTimer = new System.Windows.Forms.Timer();
                    myAnimateTimer.Tick += TrayIconAnimate_AnimateTimer;
                    myAnimateTimer.Interval = 100;
                    myAnimateTimer.Start();
                }
            }
        }

        public void Animate(Boolean reset = false)
        {
            _Animate(reset);
        }

        private void _Animate(Boolean reset)
        {
            // No frames loaded, or Dispose has cleared them: nothing to show.
            if (ourIconsList == null || ourIconsList.Count == 0)
            {
                return;
            }

            if (reset)
            {
                myIconindex = 0;
                myDirection = 1;
            }
            else if (ourIconsList.Count > 1)
            {
                // Ping-pong animation: the direction flips at either end, so with 4 icons the
                // index runs 0,1,2,3,2,1,0,1 and so on; a single icon stays.
                if (ourIconsList.Count <= (myIconindex + myDirection)
                    || (myIconindex + myDirection) < 0)
                {
                    myDirection *= -1;
                }
                myIconindex = myIconindex + myDirection;
                // A nonzero ResetAnimationIndex cuts the backward swing short: with 4 icons and
                // ResetAnimationIndex 2, the index runs 0,1,2,3, turns back to 2, matches and
                // jumps to 0, giving 0,1,2,3,0,1,2,3.
                if (ourIconsList.ResetAnimationIndex != 0
                    && myDirection < 0
                    && ourIconsList.ResetAnimationIndex == myIconindex)
                {
                    Animate(true);
                    return;
                }
            }
            if (TrayIcon != null)
            {
                TrayIcon.Icon = ourIconsList[myIconindex];
            }
        }
        #endregion Timer/Animation

        #region Icon/Visible/Text

        public String Text
        {
            get
            {
                if (TrayIcon == null)
                {
                    return String.Empty;
                }
                return TrayIcon.Text;
            }
            set
            {
                if (TrayIcon != null)
                {
                    // NotifyIcon throws on tooltip text longer than 63 characters, so the value is
                    // cut to its first 63.
                    TrayIcon.Text = value.Length > 63 ? value.Substring(0, 63) : value;
                }
            }
        }

        public Boolean Visible
        {
            get
            {
                return TrayIcon.Visible;
            }
            set
            {
                // True starts the timer and false stops it and resets to frame 0, before the
                // icon's own visibility changes.
                StartStopAnimate(!value);
                if (TrayIcon != null)
                {
                    TrayIcon.Visible = value;
                }
            }
        }

        #endregion Icon/Visible/Text
    }
}
