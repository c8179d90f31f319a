/*
 * Declares machine facts as properties: battery presence, OS product suite and caption, processor
 * name and speed, domain role, domain, workgroup, memory size; plus a field-from-table query, a
 * terminal-server check, MAC lookup by IP, and a SYSTEM-account check returning the account
 * through an out string.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Management
{
    public interface IWmiManager
    {
        bool BatteryExists { get; }

        bool PcoipInUse(string pcoipSessionName);

        ProductSuite OperatingSystemOsProductSuite { get; }

        string OperatingSystemCaption { get; }

        string ProcessorName { get; }

        string ProcessorCurrentClockSpeed { get; }

        DomainRole ComputerSystemDomainRole { get; }

        string ComputerSystemDomain { get; }

        string Workgroup { get; }

        bool IsDomainUser { get; }

        string SimpleManagementObjectSearch(string field, string table);

        /// <remarks>
        /// http://serverfault.com/questions/58274/how-do-i-figure-out-where-a-remote-desktop-connection-is-coming-from-in-windows
        /// </remarks>
        bool IsTerminalServer();     

        long TotalPhysicalMemory { get; }

        string MacAddress(string ipAddress);

        bool IsProcessRunningAsSystem(int processId, out string runningAs);
    }
}
