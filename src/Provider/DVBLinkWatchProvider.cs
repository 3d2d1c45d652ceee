using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AddinImpl;
using DVBLink.Mobile;

using AddinImpl.WatchUI;
using AddinImpl.Listing;
using AddinImpl.Utils;
using AddinImpl.UI;

namespace AddinImpl.Provider
{
    /// <summary>
    /// Plays a live channel, a recorded item or a server-started stream in the default player,
    /// keeping at most one player and one stream open at a time.
    /// </summary>
    public class DVBLinkWatchProvider : DVBLinkBaseProvider
    {
        /// <summary>
        /// Placeholders are server, port, client id and channel id; the caller passes the
        /// configured port plus one, so a port of 8100 yields 8101.
        /// </summary>
        static readonly string ourChannelStreamFormat = "http://{0}:{1}/dvblink/direct?client={2}&channel={3}";
        static readonly string ourTranscodingPart = "&transcoder={0}&height={1}&width={2}&bitrate={3}&lng={4}";
        TranscodeStreamer myStream;
        Player myPlayer;
        /// <summary>
        /// A new id per provider, so every stream this instance requests is tagged with the same
        /// client.
        /// </summary>
        Guid ClientID { get; set; }
        public DVBLinkWatchProvider(DVBLinkParams dvbParams = null) : base(dvbParams) { ClientID = Guid.NewGuid(); }
        ~DVBLinkWatchProvider()
        {
            Dispose();
        }

        /// <summary>
        /// Prefers a key that carries a media object id; otherwise the first key is used, so an
        /// empty list throws.
        /// </summary>
        public void Watch(EpgListingKeys keys)
        {
            var item = keys.Find((k) => { return k.HasMediaObjectID; });
            Watch((item == null) ? keys[0] : item);
        }
        public void Watch(EpgListingKey key)
        {
            _Watch(key);
        }
        /// <summary>
        /// Unhooks the exit handler before disposing, so closing the player does not call back into
        /// Cancel while it is already running.
        /// </summary>
        void ClosePlayer(bool soft)
        {
            try
            {
                if (myPlayer != null)
                {
                    if (myPlayer.PlayerProcess != null)
                        myPlayer.PlayerProcess.Exited -= PlayerProcess_Exited;

                    myPlayer.Dispose(soft);
                    myPlayer = null;
                }
            }
            finally
            {
                // Cleared in finally so a throwing Dispose still leaves no stale player behind.
                myPlayer = null;
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            try
            {
                // The player closes before the channel stops, and any failure in either is
                // swallowed so cancelling never throws.
                ClosePlayer(false);
                if (myStream != null)
                {
                    StopChannel(new StopStream(myStream.ChannelHandle));
                }
            }
            catch { }
            finally
            {
                if (myStream != null)
                {
                    // Short pause after the stop request before the stream is forgotten and a new
                    // one can start.
                    Thread.Sleep(200);
                    myStream = null;
                }
            }

        }
        public override void Dispose()
        {
            Cancel();
            base.Dispose();
        }
        public void StartPlayer(string stream, string name)
        {
            try
            {
                // Player.NextSessionName is appended to the name, so each start gets its own
                // playlist file.
                var playlistFile = FileTools.CreateM3u(stream, name + Player.NextSessionName);
                Logger.LogInfo(string.Format("Starting Player for stream: {0}", playlistFile), true);
                this.myPlayer = new Player(Process.Start(playlistFile), playlistFile);
                if (this.myPlayer.PlayerProcess != null)
                {
                    // Exited is raised only when EnableRaisingEvents is set; the player exiting
                    // then cancels the stream.
                    this.myPlayer.PlayerProcess.EnableRaisingEvents = true;
                    this.myPlayer.PlayerProcess.Exited += PlayerProcess_Exited;
                }
            }
            catch (Exception ex)
            {
                Cancel();
                Logger.Log(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Exited is raised on a pool thread: the cancel runs on the UI thread, and only while the
        /// exited process is still the current player's.
        /// </summary>
        private void PlayerProcess_Exited(object sender, EventArgs args)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(PlayerProcess_Exited), new object[] { sender, args });
                return;
            }
            if (myPlayer != null && myPlayer.PlayerProcess == sender)
            {
                Cancel();
            }
        }
        void _Watch(EpgListingKey key)
        {
            try
            {
                // Tears down any previous player and stream first, so only one session runs.
                Cancel();
                if (key.CanWatchMedia)
                {
                    StartPlayer(key.MediaItem.StreamUrl, key.MediaItem.VideoInfo.Title);
                }
                else
                {
                    var transcoder = TranscodingDlg.Transcoder;
                    // With no transcoder chosen, the raw channel stream is requested without
                    // transcoding parameters.
                    if (transcoder == null)
                        StartPlayer(string.Format(ourChannelStreamFormat, DVBLinkParams.Server, DVBLinkParams.Port + 1, ClientID, key.EpgChannelID), key.EpgChannelID);
                    else
                    {
                        var part = string.Format(ourTranscodingPart,
                            RequestStream.H264TS_HTTP_TIMESHIFT_TYPE,
                            transcoder.Height,
                            transcoder.Width,
                            transcoder.Bitrate,
                            transcoder.AudioTrack);
                        StartPlayer(string.Format(ourChannelStreamFormat, DVBLinkParams.Server, DVBLinkParams.Port + 1, ClientID, key.EpgChannelID) + part, key.EpgChannelID);
                    }
                }
            }
            catch (Exception ex)
            {
                Cancel();
                Logger.Log(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        public override void DataProcessing(DVBLinkResult result)
        {
            var streamer = result.ResultData as Streamer;
            if (streamer != null)
            {
                // The stream handle is stored after Cancel, because Cancel clears myStream.
                Cancel();
                this.myStream = new TranscodeStreamer(streamer);

                StartPlayer(streamer.Url, streamer.ChannelHandle.ToString());
            }
        }
        private string GetPlayerCommand(string ext = ".mpeg")
        {
            string fileType = Microsoft.Win32.Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\{0}", ext), string.Empty, string.Empty) as string;

            // get the whole command, including playerpath + params, e.g [ "C:\Program Files (x86)\Windows Media Player\wmplayer.exe" "%1" ]
            if (!string.IsNullOrEmpty(fileType))
                return Microsoft.Win32.Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\{0}\\shell\\open\\command", fileType), string.Empty, string.Empty) as string;
            return null;
        }
    }
}
