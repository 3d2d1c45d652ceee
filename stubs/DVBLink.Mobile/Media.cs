// Replaces the DVBLink client library's recorded-items model (MediaObject, MediaContainer,
// MediaItems, MediaItem, RecordedTv, RECORD_STATE). All are XML-serializable.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DVBLink.Mobile
{
    /// <summary>
    /// Reply of GET_OBJECT_CMD: the containers and items below the requested object.
    /// </summary>
    public class MediaObject
    {
        /// <summary>Containers below the object.</summary>
        public List<MediaContainer> Containers { get; set; } = new List<MediaContainer>();
        /// <summary>Items below the object.</summary>
        public MediaItems Items { get; set; } = new MediaItems();
    }

    /// <summary>
    /// A folder of recorded items.
    /// </summary>
    public class MediaContainer
    {
        /// <summary>Object id.</summary>
        public string object_id { get; set; }
        /// <summary>Object id of the parent ("" for the root).</summary>
        public string parent_id { get; set; }
        /// <summary>Display name.</summary>
        public string name { get; set; }
    }

    /// <summary>
    /// A list of recorded items.
    /// </summary>
    [XmlRoot("MediaItems")]
    public class MediaItems : List<MediaItem>
    {
    }

    /// <summary>
    /// A playable item.
    /// </summary>
    [XmlInclude(typeof(RecordedTv))]
    public class MediaItem
    {
        /// <summary>Object id.</summary>
        public string object_id { get; set; }
        /// <summary>Object id of the parent container.</summary>
        public string parent_id { get; set; }
        /// <summary>URL of the stream.</summary>
        public string StreamUrl { get; set; }
        /// <summary>URL of the thumbnail, or null.</summary>
        public string thumbnail { get; set; }
        /// <summary>What it shows.</summary>
        public VideoInfo VideoInfo { get; set; }

        /// <summary>
        /// The item as the XML of a <see cref="RecordedTv"/> (what the add-in stores and reads
        /// back with Deserialize&lt;RecordedTv&gt;).
        /// </summary>
        public string GetUDFXML()
        {
            RecordedTv tv = this as RecordedTv;
            if (tv == null)
            {
                tv = new RecordedTv { object_id = object_id, parent_id = parent_id, StreamUrl = StreamUrl, thumbnail = thumbnail, VideoInfo = VideoInfo };
            }
            return DataProvider.Serialize(tv);
        }
    }

    /// <summary>
    /// State of a recorded item.
    /// </summary>
    public enum RECORD_STATE
    {
        /// <summary>Recorded to the end.</summary>
        COMPLETED,
        /// <summary>Being recorded.</summary>
        IN_PROGRESS,
        /// <summary>Failed.</summary>
        ERROR,
        /// <summary>Stopped before the end.</summary>
        CANCELLED
    }

    /// <summary>
    /// A recorded TV programme.
    /// </summary>
    public class RecordedTv : MediaItem
    {
        /// <summary>Number of the channel it was recorded from.</summary>
        public int channel_number { get; set; }
        /// <summary>Subnumber of that channel.</summary>
        public int channel_subnumber { get; set; }
        /// <summary>Recording state.</summary>
        public RECORD_STATE state { get; set; }
    }
}
