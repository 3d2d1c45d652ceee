// Stand-in for Outlook as a program: starts the Outlook stand-in host with the add-in and runs the
// commands typed (or piped) on standard input, one a line, printing each answer.
using System;

namespace OutlookHost
{
    /// <summary>The Outlook stand-in program: <c>OutlookHost.exe [--version 12.0]</c>, commands on stdin.</summary>
    public static class Program
    {
        /// <summary>Starts the host, runs the commands until "quit" or the end of input, then quits.</summary>
        public static int Main(string[] args)
        {
            string version = "16.0";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--version" && i + 1 < args.Length)
                    version = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: OutlookHost.exe [--version 16.0|12.0] < commands");
                    return 2;
                }
            }
            using (var host = new Host(version))
            {
                host.Start();
                Console.WriteLine(host.StartReport);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    Console.WriteLine("> " + line);
                    Console.WriteLine(host.Execute(line));
                    if (line.Split(' ')[0].ToLowerInvariant() == "quit")
                        break;
                }
            }
            return 0;
        }
    }
}
