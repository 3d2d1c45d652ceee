// Stand-in for the DVBLink TV server's data: the form of the data file guide.xml that the server
// stand-in reads its channels, programmes and recorded items from.
using System.Collections.Generic;
using System.Xml.Serialization;
using DVBLink.Mobile;
using Mobile = DVBLink.Mobile;

namespace DVBLinkServer
{
    /// <summary>
    /// The data file. Times in it (a programme's or recorded item's StartTime and Duration) are
    /// minutes, StartTime counted from the server's start; the server turns them into Unix
    /// seconds and seconds.
    /// </summary>
    [XmlRoot("Guide")]
    public class GuideFile
    {
        /// <summary>The channels with their programmes.</summary>
        [XmlElement("Channel")]
        public List<GuideChannel> Channels { get; set; }
        /// <summary>The recorded items.</summary>
        [XmlElement("RecordedTv")]
        public List<RecordedTv> Recorded { get; set; }
    }

    /// <summary>
    /// A channel of the data file.
    /// </summary>
    public class GuideChannel
    {
        /// <summary>EPG id.</summary>
        [XmlAttribute("id")]
        public string EpgChannelID { get; set; }
        /// <summary>Name.</summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>Number.</summary>
        [XmlAttribute("number")]
        public int Number { get; set; }
        /// <summary>Subnumber.</summary>
        [XmlAttribute("subnumber")]
        public int Subnumber { get; set; }
        /// <summary>Programmes (StartTime and Duration in minutes).</summary>
        [XmlElement("Program")]
        public List<Mobile.Program> Programs { get; set; }
    }
}
