/*
 * Exposes the logging and debug settings read at program startup.
 */
namespace BrisaTec.ProfileUnity.Client.AppV
{
  internal interface ISettingsManager
  {
    string LogFile { get; }

    string LogLevel { get; }

    bool Debug { get; }
  }
}
