/*
 * Defines the XML shape of the elevation service configuration: a configuration root with a
 * version attribute and log, data, activemonitor and policy child elements, each holding its
 * settings as attributes. The translator fills only Policy.
 */
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    [XmlRoot("configuration")]
    public class BrisatecElevationServiceXml
    {
        /// <summary>
        /// Creating every child here means a new object serializes with all four elements, and code
        /// can write into Policy without null checks. XmlSerializer also runs this constructor when
        /// reading, so an absent element leaves a default object rather than null.
        /// </summary>
        public BrisatecElevationServiceXml()
        {
            Policy = new BrisatecElevationServicePolicyXml();
            Log = new BrisatecElevationServiceLogXml();
            Data = new BrisatecElevationServiceDataXml();
            ActiveMonitor = new BrisatecElevationServiceActiveMonitorXml();
        }
        
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("log")]
        public BrisatecElevationServiceLogXml Log { get; set; }

        [XmlElement("data")]
        public BrisatecElevationServiceDataXml Data { get; set; }

        [XmlElement("activemonitor")]
        public BrisatecElevationServiceActiveMonitorXml ActiveMonitor { get; set; }

        [XmlElement("policy")]
        public BrisatecElevationServicePolicyXml Policy { get; set; }
    }

    public class BrisatecElevationServiceActiveMonitorXml
    {
        /// <summary>
        /// Kept as a string, so the attribute text is stored verbatim and is not parsed as a
        /// boolean.
        /// </summary>
        [XmlAttribute("enabled")]
        public string Enabled { get; set; }
    }

    public class BrisatecElevationServiceLogXml
    {
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("level")]
        public string Level { get; set; }
    }

    public class BrisatecElevationServiceDataXml
    {
        [XmlAttribute("path")]
        public string Path { get; set; }
    }
}
