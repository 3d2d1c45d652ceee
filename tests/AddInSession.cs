using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DVBLinkServer;
using OutlookStandIn;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Settings = DVBLink_for_Outlook.Properties.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port and the Outlook stand-in program with the add-in
    /// started as Outlook starts it, its settings pointed at that server as a user sets them.
    /// </summary>
    public sealed class AddInSession : IDisposable
    {
        public const string CalendarPath = "Personal Folders/Calendar";
        public int Port { get; private set; }
        /// <summary>The add-in's log file of this session.</summary>
        public string LogFile { get; } = System.IO.Path.GetTempFileName();
        public DvbLinkServer Server { get; private set; }
        public OutlookHost.Host Host { get; private set; }

        public AddInSession(string outlookVersion = "16.0", bool withServer = true, Action<Settings> configure = null, string serverUser = null, string serverPassword = null)
        {
            // Each session stands for a new Outlook process: the add-in's statics start as in one.
            SetStatic(typeof(AddinImpl.Background.Synchronizer), "ourMainContext", null);
            SetStatic(typeof(AddinImpl.DynamicHandler), "ourSeriesSettings", new AddinImpl.ScheduleSettingMap());
            Port = FreePort();
            if (withServer)
            {
                Server = new DvbLinkServer(Port, "guide.xml", serverUser, serverPassword);
                Server.Start();
            }
            Host = new OutlookHost.Host(outlookVersion);
            Host.Start();
            Invoke(() =>
            {
                Settings s = Settings.Default;
                s.Reset();
                s.DVBLinkServer = "127.0.0.1";
                s.StreamingPort = (ushort)Port;
                s.LogFile = LogFile;
                s.ShowBalloon = false;
                configure?.Invoke(s);
                s.Save();
            });
        }

        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs a typed command as a user does and returns its answer.</summary>
        public string Run(string command)
        {
            return Host.Execute(command);
        }

        public void Invoke(Action action)
        {
            Host.Invoke(() => { action(); return 0; });
        }

        public T Invoke<T>(Func<T> func)
        {
            return Host.Invoke(func);
        }

        public StandInFolder Folder(string path)
        {
            return Invoke(() => ((StandInNameSpace)Host.Application.Session).FindFolder(path));
        }

        /// <summary>Waits (the loops running) until the condition, read on the UI thread, holds.</summary>
        public void WaitUntil(Func<bool> condition, string what, int seconds = 150)
        {
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now >= limit)
                {
                    Assert.Fail("timed out waiting for " + what + "; log:\n" + Log());
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>Asks for the open dialog's description until it contains the text.</summary>
        public string WaitForDialog(string text)
        {
            DateTime limit = DateTime.Now.AddSeconds(30);
            string dialog;
            while (!(dialog = Run("dialog")).Contains(text))
            {
                Assert.True(DateTime.Now < limit, "timed out waiting for " + text + " in " + dialog);
                Thread.Sleep(200);
            }
            return dialog;
        }

        /// <summary>
        /// The log so far, read with the file shared for writing: under Mono a plain read refuses
        /// the add-in's append meanwhile (sharing violation), and the Logger then drops the file.
        /// </summary>
        public string Log()
        {
            using (var stream = new System.IO.FileStream(LogFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Selects the Calendar (the first folder switch starts the provider) and waits for the guide.</summary>
        public void Sync()
        {
            Run("select \"" + CalendarPath + "\"");
            WaitUntil(() => Appointments("BBC One").Length >= 6 && Appointments("Kids Three").Length >= 6, "the guide in the channel folders");
        }

        public Outlook.AppointmentItem[] Appointments(string channel)
        {
            return Invoke(() =>
            {
                StandInFolder folder = ((StandInNameSpace)Host.Application.Session).FindFolder(CalendarPath + "/" + channel);
                return folder == null ? new Outlook.AppointmentItem[0] : folder.Items.Cast<Outlook.AppointmentItem>().ToArray();
            });
        }

        public string Property(Outlook.AppointmentItem item, string name)
        {
            return Invoke(() =>
            {
                Outlook.UserProperty p = item.UserProperties.Find(name, true);
                return p == null ? null : p.Value as string;
            });
        }

        public void Dispose()
        {
            // The handler is disposed on quit; its finalizer would dispose it again during a later
            // session and clear that session's statics (series settings, tray icon).
            AddinImpl.DynamicHandler handler = ThisAddIn.Handler;
            Host.Dispose();
            if (handler != null)
                GC.SuppressFinalize(handler);
            if (Server != null)
                Server.Dispose();
        }
    }
}
