/*
 * Legacy version 1 package layout, used to convert older files. XmlType "Package" gives it the
 * same root name as version 2, so only the Version attribute tells the two apart.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    [XmlType("Package")]
    public class PackageXmlV1
    {
        private readonly int _version;

        /// <summary>
        /// The lists start empty, so a file without those elements deserializes to empty lists
        /// rather than null.
        /// </summary>
        public PackageXmlV1()
        {
            _version = 1;

            History = new List<string>();
            InstallerNamesAndPaths = new List<string>();
        }

        /// <summary>
        /// XmlSerializer includes only properties with a public setter. The empty setter discards
        /// the value read from a file, and the attribute is always written as 1.
        /// </summary>
        [XmlAttribute]
        public int Version
        {
            get { return _version; }
            set { }
        }

        public string Id { get; set; }
        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public bool BasicPackageCreationMode { get; set; }
        public List<string> History { get; set; }
        public List<string> InstallerNamesAndPaths { get; set; }
        public string VhdPath { get; set; }
        public string VhdName { get; set; }
        public bool VhdCompression { get; set; }
        public int VhdFormat { get; set; }
        public int VhdSizeInGb { get; set; }
        public long SizeOfPackageInBytes { get; set; }
        public byte[] IconBitmapAsBytes { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public string TempVhdMountPath { get; set; }
        public bool TempIsChildMount { get; set; }
        public Guid VhdVolumnId { get; set; }
    }
}
