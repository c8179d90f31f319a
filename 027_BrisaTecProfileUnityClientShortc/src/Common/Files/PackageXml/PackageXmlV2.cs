/*
 * Version 2 package layout; it is the base of PackageXml and the form every package file is
 * written in. The constructor starts every list and Icon empty, so files lacking those elements
 * deserialize to empty collections instead of null, and an empty Icon is written as an empty
 * base64 element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    [XmlType("Package")]
    public class PackageXmlV2
    {
        private readonly int _version;

        public PackageXmlV2()
        {
            _version = 2;
            History = new List<string>();
            Installers = new List<string>();
            Icon = new byte[0];
            DependencyIdList = new List<string>();
            DependencyNameList = new List<string>();
            Links = new List<Link>();
        }

        /// <summary>
        /// The setter is empty, so the attribute is always written as 2 and any value read from a
        /// file is dropped.
        /// </summary>
        [XmlAttribute]
        public int Version
        {
            get { return _version; }
            set { }
        }

        public string Id { get; set; }
        public Guid Uuid { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// XmlSerializer stores enums by member name, such as Vhd or Fixed, so renaming a member of
        /// PackageType or VirtualDiskType stops existing files from loading.
        /// </summary>
        public PackageType PackageType { get; set; }

        public List<string> History { get; set; }
        public List<string> Installers { get; set; }

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public bool Compression { get; set; }
        public VirtualDiskType VirtualDiskType { get; set; }
        public int SizeInGb { get; set; }

        public long ActualSizeInBytes { get; set; }
        public byte[] Icon { get; set; }

        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public string MountPath { get; set; }
        public bool IsChildMount { get; set; }

        public string FlexDiskId { get; set; }
        public string CapMetadataId { get; set; }

        public List<string> DependencyIdList { get; set; }
        public List<string> DependencyNameList { get; set; }

        public List<Link> Links { get; set; }

        public string PreCacheBlocks { get; set; }
    }
}
