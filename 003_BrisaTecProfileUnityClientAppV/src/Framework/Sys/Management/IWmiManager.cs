/*
 * Declares queries for operating system, processor and computer-system details, a generic
 * field-from-table search and a terminal-server check. The file also defines the flag and role
 * enums those properties return.
 */
using System;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Sys.Management
{
    public interface IWmiManager
    {
        ProductSuite OperatingSystemOsProductSuite { get; }
        string OperatingSystemCaption { get; }
        string ProcessorName { get; }
        string ProcessorCurrentClockSpeed { get; }
        DomainRole ComputerSystemDomainRole { get; }
        string ComputerSystemDomain { get; }
        string SimpleManagementObjectSearch(string field, string table);
        bool IsTerminalServer();
    }

    /// <summary>
    /// Flags backed by uint, each a power of two so several can be set at once; the values 2048 and
    /// 4096 have no member.
    /// </summary>
    [Flags]
    public enum ProductSuite : uint
    {
        SmallBusinessServer = 1,
        Enterprise = 2,
        BackOffice = 4,
        CommunicationServer = 8,
        TerminalServices = 16,
        SmallBusinessServerRestricted = 32,
        XpEmbedded = 64,
        DataCenterServer = 128,
        TerminalServicesOneOnly = 256,
        XpHomeEdition = 512,
        WinServer2003Web = 1024,
        WinStorageServer2003R2 = 8192,
        WinServer2003Cluster = 16384
    }

    /// <summary>
    /// Members take the implicit values 0 to 5 in declaration order, so reordering them changes
    /// every value.
    /// </summary>
    public enum DomainRole
    {
        StandaloneWorkstation,
        MemberWorkstation,
        StandaloneServer,
        MemberServer,
        BackupDomainController,
        PrimaryDomainControler
    }
}
