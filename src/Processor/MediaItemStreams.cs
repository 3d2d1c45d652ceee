/*
 * Pairs a thumbnail and a stream attachment, each holding a stream string, a name and an Exists
 * flag that starts out false.
 */
using System.IO;
using DVBLink.Mobile;
using Microsoft.Office.Interop.Outlook;
using AddinImpl.Provider;
using AddinImpl.Listing;

namespace AddinImpl.Processor
{
    public class StreamAttachment
    {
        public string Stream { get; set; }
        public string Name {get; set; }
        public bool Exists { get; set; }
        public StreamAttachment(string stream, string name)
        {
            Stream = stream;
            Name = name;
            Exists = false;
        }
    }

    public class MediaItemStreams
    {
        public StreamAttachment Thumb {get; set; }
        public StreamAttachment Stream {get; set; }
        public MediaItemStreams(StreamAttachment thumb, StreamAttachment stream)
        {
            Thumb = thumb;
            Stream = stream;
        }
    }
}
