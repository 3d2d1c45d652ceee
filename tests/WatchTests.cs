/*
 * Tests Watch for a live programme and for a recording, and the Watch settings dialog. _Watch
 * clicks Watch, finds the playlist path in the log lines that click added, checks the player start
 * was logged as an error and the file sits in the temp folder, then returns its name and contents.
 * The tests match the stream URL against the session's port plus one and the transcoder settings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>
    /// Jobs 11 and 12: Watch writes the stream URL into an .m3u playlist in the temp folder and
    /// hands it to the default player (which fails on Mono and is logged); the Watch settings
    /// dialog keeps the transcoder that live TV then asks for.
    /// </summary>
    public class WatchTests
    {
        /// <summary>Selects the BBC One item, clicks Watch and returns the playlist's name and contents.</summary>
        static string[] _Watch(AddInSession session, Func<Outlook.AppointmentItem, bool> which)
        {
            // The item may show up only after the sync, so it is awaited before its index is
            // taken.
            session.WaitUntil(() => session.Appointments("BBC One").Any(which), "the item to watch");
            int index = Array.FindIndex(session.Appointments("BBC One"), a => which(a)) + 1;
            Assert.EndsWith("1 item(s) selected", session.Run("select \"" + AddInSession.CalendarPath + "/BBC One\" " + index));
            // The log length before the click limits the search to lines this click wrote.
            int before = session.Log().Length;
            Assert.Equal("clicked btnWatch", session.Run("click btnWatch"));
            string[] added = session.Log().Substring(before).Split('\n');
            const string starting = "[Info] Starting Player for stream: ";
            string file = added.Single(l => l.Contains(starting));
            // The playlist path is whatever follows the "Starting Player" prefix.
            file = file.Substring(file.IndexOf(starting) + starting.Length);
            Assert.Contains(added, l => l.Contains("[Error] ") && l.Contains("]StartPlayer-Trace:"));
            // GetDirectoryName drops the trailing separator, so it is added back before comparing
            // with the temp path.
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(file) + Path.DirectorySeparatorChar);
            return new[] { Path.GetFileName(file), File.ReadAllText(file) };
        }

        static bool _IsProgramme(Outlook.AppointmentItem a)
        {
            return a.Subject == "The Thing";
        }

        [Fact]
        public void WatchWritesTheLiveStreamAndTheRecordingIntoPlaylists()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                // The stream host is the session's port plus one.
                string host = "http://127.0.0.1:" + (session.Port + 1);
                string[] live = _Watch(session, _IsProgramme);
                // The playlist name is the channel id for live TV and the programme title for a
                // recording, then "Session_" and digits.
                Assert.Matches("^bbc1.ukSession_[0-9]+\\.m3u$", live[0]);
                // The client id has 36 characters of hex digits and dashes, the GUID text form.
                Assert.Matches("^" + host + "/dvblink/direct\\?client=[0-9a-f-]{36}&channel=bbc1\\.uk$", live[1]);

                // A recorded item lands in its channel's folder with its media object id.
                string[] recording = _Watch(session, a => session.Property(a, "ObjectID") == "recorded_tv/1");
                Assert.Matches("^The DetectivesSession_[0-9]+\\.m3u$", recording[0]);
                Assert.Equal(host + "/recordings/detectives-pilot.ts", recording[1]);
            }
        }

        [Fact]
        public void WatchSettingsDialogKeepsTheTranscoderThatLiveTvAsksFor()
        {
            using (var session = new AddInSession())
            {
                session.Sync();
                Assert.Contains("transcodingCheckBox: \"Transcode live TV\" checked=False", session.Run("click btnWatchSettings"));
                // The audio track is chosen by name, "German", but stored as the code "de".
                foreach (string set in new[] { "transcodingCheckBox true", "widthNumeric 640", "heightNumeric 360", "bitrateNumeric 1500", "audioComboBox German" })
                    session.Run("set " + set);
                Assert.Equal("pressed okButton", session.Run("press okButton"));
                session.Invoke(() =>
                {
                    Settings s = Settings.Default;
                    Assert.Equal(new object[] { true, 640, 360, 1500, "de" }, new object[] { s.TranscoderEnabled, s.TranscoderWidth, s.TranscoderHeight, s.TranscoderBitrate, s.TranscoderAudioTrack });
                });
                // With transcoding on, the live URL gets the transcoder name, height, width,
                // bitrate and language after the channel, in that order.
                Assert.EndsWith("&channel=bbc1.uk&transcoder=h264ts_http_timeshift&height=360&width=640&bitrate=1500&lng=de", _Watch(session, _IsProgramme)[1]);
            }
        }
    }
}
