/*
 * Deploys the Client.NET component in two layers: files unpacked from a zip into a Client.NET
 * subfolder of the configured destination, and three program services installed on top of them.
 * Install first checks the configured install flag. It then asks the app installer for the status
 * of that folder against a version file and picks a path: programs only when the files are
 * current, files then programs when nothing is there, or a full uninstall first when an update is
 * needed. Uninstall removes the programs before the files, and the services are removed in the
 * reverse of their install order.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet;

internal class ClientNetApp : IClientNetApp
{
    /// <summary>
    /// ClientNetZip builds the same folder name from its own literal, so the two must stay equal
    /// for the status check and the unpacking to target one folder.
    /// </summary>
    public const string SubFolder = "Client.NET";

    private readonly IAppInstaller _appInstaller;
    private readonly IClientNetZip _clientNetZip;
    private readonly string _destination;
    private readonly InstallFlag _installFlag;
    private readonly ILogManager _logManager;
    private readonly IProuNetClientLicenseService _prouNetClientLicenseService;
    private readonly IProuNetClientService _prouNetClientService;
    private readonly IProuNetCmdService _prouNetCmdService;

    private readonly string _versionFileName;

    public ClientNetApp(
        IClientNetZip clientNetZip,
        IProuNetCmdService prouNetCmdService,
        IProuNetClientService prouNetClientService,
        IProuNetClientLicenseService prouNetClientLicenseService,
        IAppInstaller appInstaller,
        IConfigurationManager configurationManager,
        ILogManager logManager)
    {
        _clientNetZip = clientNetZip;
        _prouNetCmdService = prouNetCmdService;
        _prouNetClientService = prouNetClientService;
        _prouNetClientLicenseService = prouNetClientLicenseService;
        _appInstaller = appInstaller;
        _logManager = logManager;

        _versionFileName =
            configurationManager.ClientDotNetVersionFileName;
        _installFlag = configurationManager.InstallClientDotNet;
        _destination = System.IO.Path.Combine(configurationManager.DestinationPathCalculated, SubFolder);
    }

    [Log]
    public virtual void Install()
    {
        // Any level below Deploy ends the call without touching files or programs.
        if (!_installFlag.AtLeast(InstallFlag.Deploy))
        {
            _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
            return;
        }

        // A status other than the three handled below falls through, and nothing is done.
        var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);
        _logManager.WriteDebug($"currentInstallStatus : {currentInstallStatus}");

        if (currentInstallStatus == CurrentInstallStatus.Done)
        {
            InstallPrograms();
        }
        else if (currentInstallStatus == CurrentInstallStatus.InstallNeeded)
        {
            InstallFiles();
            InstallPrograms();
        }
        else if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded)
        {
            // An update runs the full removal first, so the services are uninstalled before their
            // files are replaced.
            Uninstall();
            InstallFiles();
            InstallPrograms();
        }
    }

    [Log]
    public virtual void Uninstall()
    {
        UninstallPrograms();
        UninstallFiles();
    }


    [Log]
    protected virtual void InstallFiles()
    {
        _clientNetZip.Install();
    }

    [Log]
    protected virtual void UninstallFiles()
    {
        _clientNetZip.Uninstall();
    }

    [Log]
    protected virtual void InstallPrograms()
    {
        _prouNetCmdService.Install();
        _prouNetClientService.Install();
        _prouNetClientLicenseService.Install();
    }

    [Log]
    protected virtual void UninstallPrograms()
    {
        _prouNetClientLicenseService.Uninstall();
        _prouNetClientService.Uninstall();
        _prouNetCmdService.Uninstall();
    }
}
