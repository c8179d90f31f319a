/*
 * Unpacks the Client.NET zip from the configured source path into a Client.NET subfolder of the
 * destination. The version, the version file name and the install flag go to the file installer,
 * which decides whether to act and reports success. Only a successful install is followed by
 * creating a CmdServiceData folder inside that destination. Uninstall hands the same destination
 * to the file installer.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet;

internal class ClientNetZip : IClientNetZip
{
    private readonly string _destination;
    private readonly IFileInstaller _fileInstaller;
    private readonly InstallFlag _installFlag;
    private readonly string _source;
    private readonly string _version;
    private readonly string _versionFileName;
    private readonly string _zipFileName;

    public ClientNetZip(
        IFileInstaller fileInstaller,
        IConfigurationManager configurationManager)
    {
        _fileInstaller = fileInstaller;
        _zipFileName = "client.net.zip";
        var subFolder = "Client.NET";


        _installFlag = configurationManager.InstallClientDotNet;
        _version = configurationManager.ClientDotNetVersion;
        _versionFileName =
            configurationManager.ClientDotNetVersionFileName;

        _source = configurationManager.SourcePathCalculated;
        _destination = System.IO.Path.Combine(configurationManager.DestinationPathCalculated, subFolder);
    }

    [Log]
    public virtual void Install()
    {
        var success = _fileInstaller.InstallZip(
            _source,
            _destination,
            _version,
            _versionFileName,
            _zipFileName,
            _installFlag);

        // The data folder is created only after InstallZip returns true, so a skipped or failed
        // unpack does not create it.
        if (success)
        {
            CreateDataDirectory();
        }
    }

    [Log]
    public virtual void Uninstall()
    {
        _fileInstaller.Uninstall(_destination);
    }

    [Log]
    public virtual void CreateDataDirectory()
    {
        var dataDirectory = System.IO.Path.Combine(_destination, "CmdServiceData");

        // The existence check lets repeat installs leave an existing data folder as it is.
        if (!System.IO.Directory.Exists(dataDirectory))
        {
            System.IO.Directory.CreateDirectory(dataDirectory);
        }
    }
}
