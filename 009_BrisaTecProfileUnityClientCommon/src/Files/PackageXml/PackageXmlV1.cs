/*
 * Describes the version 1 package layout for XmlSerializer. Each public read/write property is
 * stored as a child element of a Package element, and Version is stored as an attribute.
 * PackageMapper converts loaded files to the version 2 shape.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.Files.PackageXml
{
    [XmlType("Package")]
    public class PackageXmlV1
    {
        private readonly int _version; // File version control

        public PackageXmlV1()
        {
            // Fixed at 1 whatever the file says, because the Version setter discards the value
            // XmlSerializer reads.
            _version = 1;

            // Defaults
            History = new List<string>();
            // The lists start empty, so a file without these elements still yields non-null lists.
            InstallerNamesAndPaths = new List<string>();
        }

        [XmlAttribute]
        public int Version { get => _version; set { } }

        public string Id { get; set; }
        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public bool BasicPackageCreationMode { get; set; }

        #region History

        public List<string> History { get; set; }

        #endregion

        #region Installers

        public List<string> InstallerNamesAndPaths { get; set; }

        #endregion

        #region Virtual disk file stuff

        public string VhdPath { get; set; }
        public string VhdName { get; set; }
        public bool VhdCompression { get; set; }
        public int VhdFormat { get; set; }
        public int VhdSizeInGb { get; set; }

        #endregion

        #region Icon bitmap

        public byte[] IconBitmapAsBytes { get; set; }

        #endregion

        #region Dates

        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        #endregion

        #region Size

        public long SizeOfPackageInBytes { get; set; }

        #endregion

        #region Temporary

        public string TempVhdMountPath { get; set; }
        public bool TempIsChildMount { get; set; }

        #endregion

        // ReSharper disable once InconsistentNaming
        public Guid VhdVolumnId { get; set; }
    }
}
