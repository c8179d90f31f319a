namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys.Management
{
    /// <summary>
    /// Values 0 to 5 follow the DomainRole numbering of the WMI Win32_ComputerSystem class, so the
    /// order must not change.
    /// </summary>
    public enum DomainRole
    {
        StandaloneWorkstation = 0, // Computer is not a member of a domain.
        MemberWorkstation, // Computer is a member of a domain.
        StandaloneServer, // Computer is a server that is not a member of a domain.
        MemberServer, // Computer is a server that is a member of a domain.
        BackupDomainController, // Computer is a domain controller and is the backup domain controller of the domain.
        PrimaryDomainControler, // Computer is a domain controller and is the primary domain controller of the domain.
    }

    /// <summary>
    /// Wmi Manager
    /// </summary>
    public interface IWmiManager
    {
        /// <summary>
        /// Gets the operating system os product suite.
        /// </summary>
        /// <value>
        /// The operating system os product suite.
        /// </value>
        ProductSuite OperatingSystemOsProductSuite { get; }

        /// <summary>
        /// Gets the operating system caption.
        /// </summary>
        /// <value>
        /// The operating system caption.
        /// </value>
        string OperatingSystemCaption { get; }

        /// <summary>
        /// Gets the name of the processor.
        /// </summary>
        /// <value>
        /// The name of the processor.
        /// </value>
        string ProcessorName { get; }

        /// <summary>
        /// Gets the processor current clock speed.
        /// </summary>
        /// <value>
        /// The processor current clock speed.
        /// </value>
        string ProcessorCurrentClockSpeed { get; }

        /// <summary>
        /// Gets the computer system domain role.
        /// </summary>
        /// <value>
        /// The computer system domain role.
        /// </value>
        DomainRole ComputerSystemDomainRole { get; }

        /// <summary>
        /// Gets the computer system domain.
        /// </summary>
        /// <value>
        /// The computer system domain.
        /// </value>
        string ComputerSystemDomain { get; }

        /// <summary>
        /// Simples the management object search.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        string SimpleManagementObjectSearch(string field, string table);

        /// <summary>
        /// Determines whether this instance is terminal server.
        /// </summary>
        /// <returns></returns>
        bool IsTerminalServer();
    }

    /// <summary>
    /// Bit flags in the layout of the OS product-suite mask. Several can be set at once, so test
    /// them with HasFlag.
    /// </summary>
    [System.Flags]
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
        /// Bits 0x800 and 0x1000 have no named member here, so those values appear only as raw
        /// numbers.
        /// </summary>
        WinStorageServer2003R2 = 0x00002000,
        WinServer2003Cluster = 0x00004000,
    }
}
