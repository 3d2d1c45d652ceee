/*
 * Wraps a DVBLink Streamer and exposes its channel handle and URL as read-through properties.
 * Dispose and the finalizer do nothing beyond calling it.
 */
using System;
using DVBLink.Mobile;

namespace AddinImpl.Provider
{
    public class TranscodeStreamer : IDisposable
    {
        public TranscodeStreamer(Streamer src)
        {
            SrcStreamer = src;
        }
        ~TranscodeStreamer()
        {
            Dispose();
        }
        public Streamer SrcStreamer { get; set; }
        /// <summary>
        /// Both properties read the current SrcStreamer each time, so replacing SrcStreamer changes
        /// what they return.
        /// </summary>
        public long ChannelHandle { get { return SrcStreamer.ChannelHandle; } }
        public string Url { get { return SrcStreamer.Url; } }

        public void Dispose()
        {
        }
    }
}
