/*
 * Read-only view of the run's settings that Service and the logging bindings consume, with the log
 * file path already worked out.
 */
namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
    internal interface ISettingsManager
    {
        string LogLevel { get; }
        string LogFileNameAndPathCalculated { get; }
        string AllowedServiceShortNames { get; }
        string ServiceShortName { get; }
        string Action { get; }
        int ServiceTimeoutInMs { get; }
    }
}
