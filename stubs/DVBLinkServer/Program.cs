// Stand-in for the DVBLink TV server program: runs DvbLinkServer on 127.0.0.1 with the data file
// guide.xml beside the program.
using System;
using System.IO;
using System.Threading;

namespace DVBLinkServer
{
    /// <summary>
    /// DVBLinkServer.exe [port] [user password]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens on 127.0.0.1:port (default 8100) until killed or Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8100;
            if (args.Length == 2 || args.Length > 3 || (args.Length > 0 && !int.TryParse(args[0], out port)))
            {
                Console.Error.WriteLine("usage: DVBLinkServer.exe [port] [user password]");
                return 1;
            }
            string user = args.Length == 3 ? args[1] : null;
            string password = args.Length == 3 ? args[2] : null;
            string guide = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "guide.xml");
            using (ManualResetEvent stop = new ManualResetEvent(false))
            using (DvbLinkServer server = new DvbLinkServer(port, guide, user, password))
            {
                server.Start();
                Console.WriteLine("DVBLink server stand-in listening on 127.0.0.1:" + port);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
