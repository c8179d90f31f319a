/*
 * XML serialization model for an elevation policy made of a whitelist and a blacklist. Each list
 * entry is written as a "path" element whose attributes hold match values (contains, equals, hash,
 * startswith, endswith, signed). An entry can nest one child "path" element of the same type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    public class BrisatecElevationServicePolicyXml
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can append entries to a new instance
        /// straight away without a null check.
        /// </summary>
        public BrisatecElevationServicePolicyXml()
        {
            WhiteList = new List<BrisatecElevationServicePolicyItemXml>();
            BlackList = new List<BrisatecElevationServicePolicyItemXml>();
        }

        [XmlArray("whitelist")]
        [XmlArrayItem("path")]
        public List<BrisatecElevationServicePolicyItemXml> WhiteList { get; set; }

        [XmlArray("blacklist")]
        [XmlArrayItem("path")]
        public List<BrisatecElevationServicePolicyItemXml> BlackList { get; set; }
    }

    public class BrisatecElevationServicePolicyItemXml
    {
        [XmlAttribute(AttributeName = "contains")]
        public string Contains { get; set; }

        [XmlAttribute(AttributeName = "equals")]
        public string Equal { get; set; }

        [XmlAttribute(AttributeName = "hash")]
        public string Hash { get; set; }

        [XmlAttribute(AttributeName = "startswith")]
        public string StartsWith { get; set; }

        [XmlAttribute(AttributeName = "endswith")]
        public string EndsWith { get; set; }

        [XmlAttribute(AttributeName = "signed")]
        public string Signed { get; set; }

        /// <summary>
        /// The entry type refers to itself, so path elements can nest to any depth, one child per
        /// level.
        /// </summary>
        [XmlElement(ElementName = "path")]
        public BrisatecElevationServicePolicyItemXml Path { get; set; }
    }
}
