/*
 * Defines the shape of the inventory XML: a root <inventory> element with lower-case child
 * elements for each machine detail, plus wrapped lists of applications, thin apps, hotfixes,
 * redirections and flex apps. FlexAppXml and RedirectionXml describe the items of the last two
 * lists, and the attribute names set the element names in the output.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.Inventory
{
    [XmlRoot("inventory")]
    public class LegacyInventoryXml
    {
        public LegacyInventoryXml()
        {
            // XmlHotFixes is not created here and stays null unless set; a null list is left out
            // of the output, so no <hotfixes> element is written.
            XmlApplications = new List<string>();
            XmlThinApps = new List<string>();
            XmlRedirections = new List<RedirectionXml>();
            XmlFlexApps = new List<FlexAppXml>();
        }

        [XmlElement("timestamp")]
        public string TimestampString { get; set; }

        [XmlIgnore]
        public DateTime Timestamp
        {
            get
            {
                // The parse result is ignored; a missing or unreadable string gives
                // DateTime.MinValue, and parsing uses the current culture, matching how
                // InventoryModule writes it.
                DateTime.TryParse(TimestampString, out var value);

                return value;
            }
        }

        [XmlElement("computername")]
        public string ComputerName { get; set; }

        [XmlElement("domain")]
        public string Domain { get; set; }

        [XmlElement("username")]
        public string Username { get; set; }

        [XmlElement("processor")]
        public string Processor { get; set; }

        [XmlElement("memory")]
        public string Memory { get; set; }

        [XmlElement("resolution")]
        public string Resolution { get; set; }

        [XmlElement("macaddress")]
        public string MacAddress { get; set; }

        [XmlElement("ipaddress")]
        public string IpAddress { get; set; }

        [XmlElement("operatingsystem")]
        public string OperatingSystem { get; set; }

        [XmlElement("ieversion")]
        public string IeVersion { get; set; }

        [XmlElement("servicepack")]
        public string ServicePack { get; set; }

        [XmlArray("applications")]
        [XmlArrayItem("application", typeof(string))]
        public List<string> XmlApplications { get; set; }

        [XmlArray("thinapps")]
        [XmlArrayItem("thinapp", typeof(string))]
        public List<string> XmlThinApps { get; set; }

        [XmlArray("hotfixes")]
        [XmlArrayItem("hotfix", typeof(string))]
        public List<string> XmlHotFixes { get; set; }

        [XmlArray("redirections")]
        [XmlArrayItem("redirection", typeof(RedirectionXml))]
        public List<RedirectionXml> XmlRedirections { get; set; }

        [XmlArray("flexapps")]
        [XmlArrayItem("flexapp", typeof(FlexAppXml))]
        public List<FlexAppXml> XmlFlexApps { get; set; }
    }

    public class FlexAppXml
    {
        [XmlElement("app_name")]
        public string ApplicationName { get; set; }

        [XmlElement("installer_name")]
        public string InstallerName { get; set; }
    }

    /// <summary>
    /// An individual redirection entry
    /// </summary>
    public class RedirectionXml
    {
        [XmlElement("shell_folder")]
        public string ShellFolder { get; set; }

        /// <summary>
        /// The element names do not follow the property names: CurrentLocation is written as
        /// current_target and TargetLocation as target.
        /// </summary>
        [XmlElement("current_target")]
        public string CurrentLocation { get; set; }

        [XmlElement("target")]
        public string TargetLocation { get; set; }

        [XmlElement("state")]
        public string State { get; set; }
    }
}
