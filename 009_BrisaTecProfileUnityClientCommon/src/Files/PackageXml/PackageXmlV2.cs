/*
 * Describes the current package layout for XmlSerializer. Public read/write properties become
 * child elements of a Package element, Version becomes an attribute, and Link and FileAssociation
 * entries are stored as nested lists. PackageXml derives from this class unchanged. PackageMapper
 * converts to and from version 1, which lacks the dependency, link, file association, cache and
 * alternate file members.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    [XmlType("Package")]
    public class PackageXmlV2
    {
        private readonly int _version; // File version control

        public PackageXmlV2()
        {
            // Always 2, whatever Version attribute the file carries, because the setter ignores
            // the value that is read.
            _version = 2;

            // Every collection and the icon start non-null, so files missing those elements still
            // load as empty values.
            History = new List<string>();
            Installers = new List<string>();
            Icon = new byte[0];
            DependencyIdList = new List<string>();
            DependencyNameList = new List<string>();
            Links = new List<Link>();
            FileAssociations = new List<FileAssociation>();
        }

        [XmlAttribute]
        public int Version { get => _version; set { } }

        public string Id { get; set; }

        public Guid Uuid { get; set; }

        public string DisplayName { get; set; }

        public PackageType PackageType { get; set; }

        public List<string> History { get; set; }

        public List<string> Installers { get; set; }

        public string FilePath { get; set; }

        public string FileName { get; set; }

        public bool Compression { get; set; }

        public VirtualDiskType VirtualDiskType { get; set; }

        public int SizeInGb { get; set; }

        public long ActualSizeInBytes { get; set; }

        /// <summary>
        /// XmlSerializer stores this array as base64 text.
        /// </summary>
        public byte[] Icon { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateModified { get; set; }

        #region Temporary

        /// <summary>
        /// Although grouped as temporary, these are public read/write properties and are still
        /// written to the file.
        /// </summary>
        public string MountPath { get; set; }

        public bool IsChildMount { get; set; }

        #endregion

        public string FlexDiskId { get; set; }

        public string CapMetadataId { get; set; }

        public List<string> DependencyIdList { get; set; }

        public List<string> DependencyNameList { get; set; }

        public List<Link> Links { get; set; }

        public List<FileAssociation> FileAssociations { get; set; }

        public string PreCacheBlocks { get; set; }
        
        public int MemoryCacheSizeMiB { get; set; }

        public string PrePlayBlocks { get; set; }

        public string AltDataFileName { get; set;  }
    }

    public class Link
    {
        public string Location { get; set; }

        public int IconIndex { get; set; }

        public string IconLocation { get; set; }

        public string Arguments { get; set; }

        public string Description { get; set; }

        public int Hotkey { get; set; }

        public string Target { get; set; }

        public int ShowCommand { get; set; }

        public string WorkingDirectory { get; set; }
    }

    public class FileAssociation
    {
        /// <summary>
        /// Has no default, so it is null when the element is absent from the file.
        /// </summary>
        public List<string> Extensions { get; set; }

        public int LinkIndex { get; set; }

        public bool SetBrowser { get; set; }
    }
}
