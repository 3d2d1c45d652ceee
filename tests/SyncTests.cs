/*
 * Checks the first sync into Outlook and how a single server request ends when the server never
 * answers. The first test reads one synced appointment's fields and user properties. The second
 * runs DVBLinkThread against a bare TcpListener that accepts the connection and stays silent,
 * covering both the timeout result and disposal during the wait.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AddinImpl.Background;
using AddinImpl.Provider;
using DVBLink.Mobile;
using Xunit;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 1 and 2: the start, the first sync and the periodic resync.</summary>
    public class SyncTests
    {
        [Fact]
        public void FirstFolderSwitchSyncsTheGuideIntoOneFolderAChannel()
        {
            using (var session = new AddInSession())
            {
                // Taken before Sync, so both the synced programme's start and LastSync can be
                // compared with it.
                DateTime before = DateTime.UtcNow;
                session.Sync();

                var detectives = session.Appointments("BBC One").Single(a => a.Body.Contains("A body is found on the pier."));
                Assert.Equal("BBC One", detectives.Location);
                Assert.Equal(50, detectives.Duration);
                Assert.True(detectives.StartUTC > before);
                Assert.StartsWith("The Detectives", detectives.Subject);
                Assert.Contains("Jane Smith", detectives.Body);
                Assert.Contains("Drama", detectives.Categories);
                Assert.Equal("bbc1.uk", session.Property(detectives, "EpgChannelID"));
                Assert.False(string.IsNullOrEmpty(session.Property(detectives, "EpgProgramID")));
                session.WaitUntil(() => Settings.Default.LastSync >= before, "LastSync", 90);
            }
        }

        /// <summary>Each request's worker, against a server that takes the request and never answers.</summary>
        [Fact]
        public void ARequestTheServerLeavesUnansweredEndsWithAnErrorOrWhenDisposed()
        {
            // Port 0 takes a free port; the real one is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = new DVBLinkParams("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, "", "");
                // Builds and starts a channel-list request with the given wait and HasResult
                // handler.
                Func<int, EventHandler, DVBLinkThread> start = (wait, hasResult) =>
                {
                    var thread = new DVBLinkThread(new DVBLinkParams(DataProvider.GET_CHANNELS_CMD, new ChannelsRequest(), server), wait, null);
                    thread.HasResult += hasResult;
                    thread.StartThread();
                    return thread;
                };

                // No data within the wait: the caller is told with an error result.
                using (var told = new ManualResetEventSlim())
                {
                    // A one-unit wait: the connection is accepted but no data ever comes, and told
                    // is set once HasResult fires, with a 10-second margin.
                    DVBLinkThread silent = start(1, (sender, args) => told.Set());
                    using (listener.AcceptTcpClient())
                        Assert.True(told.Wait(10000), "no result after the wait");
                    // The single result is a ConnectionError that carries a TimeoutException.
                    DVBLinkResult result = silent.GetData().Single();
                    Assert.Equal(StatusCode.ConnectionError, result.ErrorCode.Status);
                    Assert.IsType<TimeoutException>(result.ErrorCode.ex);
                    silent.Dispose();
                }

                // Disposed while waiting: the request is cancelled and its connection closed.
                DVBLinkThread waiting = start(60, null);
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // After Dispose the server side reads until the connection ends: a close
                    // yields 0 bytes and a reset an IOException with ConnectionReset, both
                    // accepted, while the 10-second timeout fails the test if the connection stays
                    // open.
                    waiting.Dispose();
                    client.ReceiveTimeout = 10000;
                    try
                    {
                        while (client.GetStream().Read(new byte[4096], 0, 4096) > 0) { }
                    }
                    catch (IOException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.ConnectionReset) { }
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                listener.Stop();
            }
        }
    }
}
