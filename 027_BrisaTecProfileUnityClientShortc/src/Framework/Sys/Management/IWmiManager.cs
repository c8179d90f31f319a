using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Management
{
    /// <summary>
    /// Values follow the WMI Win32_ComputerSystem DomainRole codes, so casting the raw number maps
    /// directly onto them.
    /// </summary>
    public enum DomainRole
    {
        StandaloneWorkstation = 0,
        MemberWorkstation = 1,
        StandaloneServer = 2,
        MemberServer = 3,
        BackupDomainController = 4,
        /// <summary>
        /// Takes the implicit value 5, one more than the member before it.
        /// </summary>
        PrimaryDomainControler
    }

    /// <summary>
    /// Each member is a single bit, so several suites can be present at once; test them with
    /// HasFlag or a bitwise AND, not equality.
    /// </summary>
    [Flags]
    public enum ProductSuite : uint
    {
        SmallBusinessServer = 0x00000001,
        Enterprise = 0x00000002,
        BackOffice = 0x00000004,
        CommunicationServer = 0x00000008,
        TerminalServices = 0x00000010,
        SmallBusinessServerRestricted = 0x00000020,
        XpEmbedded = 0x00000040,
        DataCenterServer = 0x00000080,
        TerminalServicesOneOnly = 0x00000100,
        XpHomeEdition = 0x00000200,
        WinServer2003Web = 0x00000400,
        /// <summary>
        /// The bit pattern jumps from 0x400 to 0x2000, so the values in between have no named
        /// member.
        /// </summary>
        WinStorageServer2003R2 = 0x00002000,
        WinServer2003Cluster = 0x00004000,
    }

    public interface IWmiManager
    {
        /// <summary>
        /// A value indicating the product suites available on the system.
        /// </summary>
        ProductSuite OperatingSystemOsProductSuite { get; }

        /// <summary>
        /// A short textual description of the object.
        /// </summary>
        string OperatingSystemCaption { get; }

        string ProcessorName { get; }

        #region Processor

        string ProcessorCurrentClockSpeed { get; }

        #endregion

        #region Computer System

        /// <summary>
        /// A value indicating if the local machine is a computer,
        /// a server or a domain controller?
        /// </summary>
        DomainRole ComputerSystemDomainRole { get; }

        string ComputerSystemDomain { get; }

        #endregion

        /// <summary>
        /// Runs simple WMI query - only one result field and one
        /// table.
        /// </summary>
        /// <param name="field">What data to return, e.g. Name</param>
        /// <param name="table">What WMI table to query, e.g. OperatingSystem.</param>
        string SimpleManagementObjectSearch(string field, string table);

        /// <summary>
        /// Terminal services support can also be detected with the TerminalServices bit of
        /// OperatingSystemOsProductSuite.
        /// </summary>
        bool IsTerminalServer();
    }
}
