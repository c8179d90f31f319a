/*
 * Declares a way to start a client program with a set of switches and to ask whether it is still
 * running; Run reports the outcome as a bool.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    #region Interface

    public interface IClientExeCommand
    {
        /// <summary>
        /// Only logon, async and machineLevel are required; the other nine default to false or
        /// null, so callers can name just the options they change.
        /// </summary>
        bool Run(bool logon, bool async, bool machineLevel, string workingDirectory = null, bool elevated = false, bool persistIni = false, bool cache = false, bool splash = false, bool initialLogon = false, bool oneLog = false, string ini = null, string modules = null);
        bool IsRunning();
    }

    #endregion
}
