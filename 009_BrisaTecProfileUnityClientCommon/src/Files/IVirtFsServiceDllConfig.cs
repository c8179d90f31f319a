/*
 * Contract for editing a settings file: setting two options and adding, removing or listing
 * monitored process names. Each operation comes as a pair, one using a default file and one taking
 * an explicit path.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public interface IVirtFsServiceDllConfig
    {
        void UpdateAppstreamMode(bool appstreamMode);
        void UpdateAppstreamMode(string file, bool appstreamMode);
        void UpdateOneDriveHandlerEnabled(bool oneDriveHandlerEnabled);
        void UpdateOneDriveHandlerEnabled(string file, bool oneDriveHandlerEnabled);
        /// <summary>
        /// Returns the setting as text rather than as a bool.
        /// </summary>
        string GetOneDriveHandlerEnabled();
        string GetOneDriveHandlerEnabled(string file);
        void AddMonitoredProcesses(string monitoredProcess);
        void AddMonitoredProcesses(string file, string monitoredProcess);
        void RemoveMonitoredProcesses(string monitoredProcess);
        void RemoveMonitoredProcesses(string file, string monitoredProcess);
        string[] ListMonitoredProcesses();
        string[] ListMonitoredProcesses(string file);
    }
}
