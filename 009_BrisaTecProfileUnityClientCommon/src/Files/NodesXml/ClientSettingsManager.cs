/*
 * Builds a ClientSettings by finding a settings XML file, deserializing it through the
 * version-aware serializer, and overlaying connection strings read from the registry. Get works
 * out three candidate files: nodes.xml and ClientSettings.xml in the configured directory, and a
 * ClientSettings.xml cache under ProgramData. It checks whether each exists without letting
 * exceptions escape, and tries secondary paths when neither configured file is found. It prefers
 * ClientSettings.xml, then the cache, then nodes.xml, and can copy the chosen file into the cache.
 * Get returns null when no file is found or when no MQ connection string results.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using System;
using System.Collections.Generic;
using static System.Environment;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    //This class provides access to the the client configuration which is found in different places.
    public class ClientSettingsManager : IClientSettingsManager
    {
        /// <summary>
        /// Read-only file system abstraction. Besides existence checks and reads, it supplies
        /// Path.Combine and the Download call used to fill the cache.
        /// </summary>
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ILogManager _logManager;
        private readonly INodesXmlSerializer _nodesXmlSerializer;
        private readonly IRegistryManager _registryManager;
        /// <summary>
        /// Consulted only when neither configured settings file exists.
        /// </summary>
        private readonly ISecondaryPath _secondaryPath;

        public ClientSettingsManager(ICloudFileSystemReadOnly fileSystem, ILogManager logManager,
            IRegistryManager registryManager, INodesXmlSerializer nodesXmlSerializer, ISecondaryPath secondaryPath)
        {
            _fileSystem = fileSystem;
            _logManager = logManager;
            _registryManager = registryManager;
            _nodesXmlSerializer = nodesXmlSerializer;
            _secondaryPath = secondaryPath;
        }

        /// <summary>
        /// updateCache controls whether the chosen file is copied to the local cache.
        /// configSourcePathCalculated is passed to the serializer, which uses it only when the
        /// registry gives no explicit directory. Exceptions from resolving that directory or from
        /// deserializing are not caught here.
        /// </summary>
        [Log(Args = true)]
        public virtual ClientSettings Get(bool updateCache, string configSourcePathCalculated = null)
        {
            var nodesXmlFile = _nodesXmlSerializer.NodeXmlFileNameAndPath(configSourcePathCalculated);
            var clientSettingsXmlFile = _nodesXmlSerializer.NodeXmlFileNameAndPath2(configSourcePathCalculated);
            // The cache sits at a fixed location on the system drive, with environment variables
            // expanded, so it does not move when the configured source directory changes.
            var cachedClientSettingsXmlFile =
                ExpandEnvironmentVariables(
                    _fileSystem.Path.Combine(@"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Config", _nodesXmlSerializer.NodesXmlFileName2()));

            // TryFileExists turns any exception into false, so an unreachable cloud path counts as
            // missing instead of aborting Get.
            var nodesXmlFileExists = TryFileExists(nodesXmlFile);
            var clientSettingsXmlFileExists = TryFileExists(clientSettingsXmlFile);
            var cachedClientSettingsXmlFileExists = TryFileExists(cachedClientSettingsXmlFile);

            //check for registry keys indicating mq or license server connection strings discovered by the installer with credential provided
            var regMqConnectionString = GetRegMqConnectionString();
            var regLicenseServerConnectionString = GetRegLicenseServerConnectionString();
            var regFlexDiskConnectionString = GetRegFlexDiskConnectionString();

            _logManager.WriteDebug("nodesXmlFile                      : " + nodesXmlFile);
            _logManager.WriteDebug($"nodesXmlFileExists                : {nodesXmlFileExists}");
            _logManager.WriteDebug("clientSettingsXmlFile             : " + clientSettingsXmlFile);
            _logManager.WriteDebug($"clientSettingsXmlFileExists       : {clientSettingsXmlFileExists}");
            _logManager.WriteDebug("cachedClientSettingsXmlFile       : " + cachedClientSettingsXmlFile);
            _logManager.WriteDebug($"cachedClientSettingsXmlFileExists : {cachedClientSettingsXmlFileExists}");
            _logManager.WriteDebug("regMqConnectionString             : " + regMqConnectionString);
            _logManager.WriteDebug("regLicenseServerConnectionString  : " + regLicenseServerConnectionString);
            _logManager.WriteDebug("regFlexDiskConnectionString       : " + regFlexDiskConnectionString);


            // Whether the cache exists is not considered here. A secondary hit sets
            // clientSettingsXmlFileExists, so a file found on a secondary path is preferred over
            // the cache.
            if (!nodesXmlFileExists && !clientSettingsXmlFileExists)
            {
                //if cached and primary are not available, let's check the secondary path
                _logManager.WriteDebug("could not find nodes/clientsettings.xml file, checking secondary paths");
                // The secondary lookup is keyed by the primary ClientSettings.xml path, not by the
                // nodes.xml path.
                var secondaries = _secondaryPath.Get(clientSettingsXmlFile);
                if (secondaries != null && secondaries.Count > 0)
                {
                    _logManager.WriteDebug("found secondary paths:");
                    secondaries?.ForEach(x => _logManager.WriteDebug("   " + x));
                }
                else
                {
                    _logManager.WriteDebug("no secondary paths found");
                }

                if (secondaries != null)
                {
                    // Every existing secondary overwrites the previous choice, so the last
                    // existing path in list order wins. For the list [A, B] with both files
                    // present, B is used. A failure on one entry is logged and the loop goes on to
                    // the next.
                    foreach (var secondary in secondaries)
                    {
                        try
                        {
                            if (_fileSystem.File.Exists(secondary))
                            {
                                _logManager.WriteDebug("found client settings on secondary path '" + secondary + "'");
                                clientSettingsXmlFile = secondary;
                                clientSettingsXmlFileExists = true;
                            }
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("problem testing if file exist at secondary path '" + secondary + "', " + e.GetType().Name + " " + e.Message);
                        }
                    }
                }
            }

            // This is the first of two null returns. The second comes later, when no MQ connection
            // string is found.
            if (!nodesXmlFileExists && !clientSettingsXmlFileExists && !cachedClientSettingsXmlFileExists)
            {
                //even though there is no error from this to fail the whole UCWS, it seems to be the way this should go so I'll put it here
                _logManager.WriteError("could not file nodes/clientsettings.xml file ANYWHERE, is the path to the file configured?  is the file in that path? for cloud paths, have credentials been provided?");
                return null;
            }

            string path = null;
            var thereAreClientSettings = false;
            NodesXmlV3 obj = null;

            // Precedence is ClientSettings.xml (primary or secondary), then the cache, then
            // nodes.xml. For example, with ClientSettings.xml missing but the cache and nodes.xml
            // present, the cache is read and nodes.xml is ignored.
            if (clientSettingsXmlFileExists)
            {
                _logManager.WriteDebug("using client settings xml file '" + clientSettingsXmlFile + "'");
                path = clientSettingsXmlFile;
                thereAreClientSettings = true;
            }
            else if (cachedClientSettingsXmlFileExists)
            {
                _logManager.WriteDebug("using cached client settings xml file '" + cachedClientSettingsXmlFile + "'");
                path = cachedClientSettingsXmlFile;
                thereAreClientSettings = true;
            }
            else if (nodesXmlFileExists)
            {
                _logManager.WriteDebug("using nodes xml file '" + nodesXmlFile + "'");
                path = nodesXmlFile;
                thereAreClientSettings = true;
            }

            //deserialize from whatever xml file we settled on, if one
            if (thereAreClientSettings)
            {
                // The serializer picks a format from the root version attribute and converts older
                // formats to NodesXmlV3.
                obj = _nodesXmlSerializer.Deserialize(path);
            }

            //update cache
            //don't need to update cache if that's what we were using
            if (updateCache && path != null && path != cachedClientSettingsXmlFile)
            {
                // Caching is skipped when the cache was the source. If nodes.xml was chosen, it is
                // copied under the ClientSettings.xml cache name, and later calls pick the cache
                // ahead of nodes.xml. This works because Deserialize reads the version from the
                // content, not from the file name. A failed copy is only a warning, and the object
                // already deserialized is still used.
                _logManager.WriteDebug("caching '" + path + "' to '" + cachedClientSettingsXmlFile + "'");
                try
                {
                    _fileSystem.File.Download(path, cachedClientSettingsXmlFile, true);
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning("problem downloading to cache. '" + e.GetType().Name + "' '" + e.Message + "'");
                }
            }

            if (thereAreClientSettings)
            {
                // Reads the chosen file a second time, only to log its raw text.
                _logManager.WriteDebug("raw file contents for : " + path);
                _logManager.WriteDebug(_fileSystem.File.ReadAllText(path));
            }

            //determine if the xml file settings should be overridden
            //values provided by uwm via registry take precedence over xml files
            var mqConnectionString = (string)null;
            // These defaults stand when neither the registry nor the XML supplies a value. Strings
            // stay null, multiSession stays false, and groups stays an empty list, so Groups is
            // never null.
            var licenseServerConnectionString = (string)null;
            var licenseMode = (string)null;
            var flexDiskConnectionString = (string)null;
            var multiSession = false;
            var diskMode = (string)null;
            var groups = new List<ProfileDiskConfigGroup>();

            // A registry value, even an empty string, wins over the XML value because only null is
            // tested.
            if (regMqConnectionString != null)
            {
                _logManager.WriteDebug("using reg mq connection string");
                mqConnectionString = regMqConnectionString;
            }
            else if (obj?.MqConnectionString != null)
            {
                _logManager.WriteDebug("using settings xml mq connection string");
                mqConnectionString = obj.MqConnectionString;
            }

            if (regLicenseServerConnectionString != null)
            {
                _logManager.WriteDebug("using reg license server connection string");
                licenseServerConnectionString = regLicenseServerConnectionString;
            }
            else if (obj?.LicenseServerConnectionString != null)
            {
                _logManager.WriteDebug("using settings xml license server connection string");
                licenseServerConnectionString = obj.LicenseServerConnectionString;
            }

            // License mode comes only from XML. Files converted from versions 1.0 and 2.0 get
            // "Unknown" from the serializer.
            if (obj?.LicenseMode != null)
            {
                _logManager.WriteDebug("using settings xml licenseMode");
                licenseMode = obj.LicenseMode;
            }

            if (regFlexDiskConnectionString != null)
            {
                _logManager.WriteDebug("using reg flexdisk connection string");
                flexDiskConnectionString = regFlexDiskConnectionString;
            }
            else if (obj?.FlexDiskConnectionString != null)
            {
                _logManager.WriteDebug("using settings xml flexdisk connection string");
                flexDiskConnectionString = obj.FlexDiskConnectionString;
            }

            // The comparison is exact and case-sensitive, so "true" or "TRUE" give false. Files
            // converted from older versions always carry "False".
            if (obj?.MultiSession != null)
            {
                _logManager.WriteDebug("using settings xml multiSession");
                multiSession = obj.MultiSession == "True";
            }

            if (obj?.DiskMode != null)
            {
                _logManager.WriteDebug("using settings xml diskMode");
                diskMode = obj.DiskMode;
            }

            // When the XML has groups, the returned list is the same instance as obj.Groups.
            // Otherwise the empty default list is kept.
            if (obj?.Groups?.Count > 0)
            {
                _logManager.WriteDebug("using settings xml groups");
                groups = obj.Groups;
            }


            //create an object for whatever made it to this point
            var clientSettings = new ClientSettings
            {
                MqConnectionString = mqConnectionString,
                LicenseServerConnectionString = licenseServerConnectionString,
                FlexDiskConnectionString = flexDiskConnectionString,
                LicenseMode = licenseMode,
                MultiSession = multiSession,
                DiskMode = diskMode,
                Groups = groups
            };

            //this shouldn't spew so much but it's been helpful for debugging the many variations that can get us to this point
            _logManager.WriteDebug("mqConnectionString : " + clientSettings.MqConnectionString);
            _logManager.WriteDebug("LicSrvConnectionStr: " + clientSettings.LicenseServerConnectionString);
            _logManager.WriteDebug("licenseMode        : " + clientSettings.LicenseMode);
            _logManager.WriteDebug("FlexDiskConnStr    : " + clientSettings.FlexDiskConnectionString);
            _logManager.WriteDebug($"multiSession       : {clientSettings.MultiSession}");
            _logManager.WriteDebug("diskMode           : " + clientSettings.DiskMode);
            _logManager.WriteDebug($"groups             : {clientSettings.Groups.Count}");
            // Logs each group with its assignments. The group constructor initializes Assignments
            // to an empty list.
            for (var i = 0; i < clientSettings.Groups.Count; i++)
            {
                var group = clientSettings.Groups[i];
                _logManager.WriteDebug($"   Group {i + 1}");
                _logManager.WriteDebug("   VirtualDiskPath           : " + group.VirtualDiskPath);
                _logManager.WriteDebug("   VirtualDiskSizeInGb       : " + group.VirtualDiskSizeInGb);
                _logManager.WriteDebug("   VirtualDiskCompression    : " + group.VirtualDiskCompression);
                _logManager.WriteDebug("   VirtualDiskFormat         : " + group.VirtualDiskFormat);
                foreach (var assignment in group.Assignments)
                {
                    _logManager.WriteDebug("      assignment             : " + assignment.Name + " " + assignment.Sid + " " + assignment.Kind);
                }
            }

            // A missing MQ connection string rejects the whole result, even when the other fields
            // were found. Callers therefore get null both for "no file" and for "no MQ string".
            if (clientSettings.MqConnectionString == null)
            {
                _logManager.WriteWarning("mqConnectionString is null, will return null");
                return null;
            }

            return clientSettings;
        }




        /// <summary>
        /// Reads the value from the product key under SOFTWARE, then falls back to the same key
        /// under Wow6432Node. The value is converted with ToString, and null means it is absent in
        /// both places. The other two registry readers follow the same pattern.
        /// </summary>
        private string GetRegMqConnectionString()
        {
            var raw = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "MqConnectionString", RegistryView.Default);
            raw = raw ?? _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity", "MqConnectionString", RegistryView.Default);
            string result = null;
            if (raw != null)
            {
                result = raw.ToString();
            }
            return result;
        }

        /// <summary>
        /// Same two-key lookup for the license server connection string. A found value is logged.
        /// </summary>
        private string GetRegLicenseServerConnectionString()
        {
            var raw = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "LicenseServerConnectionString", RegistryView.Default);
            raw = raw ?? _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity", "LicenseServerConnectionString", RegistryView.Default);
            string result = null;
            if (raw != null)
            {
                _logManager?.WriteDebug($"found reg licenseServerConnectionString {raw}");
                result = raw.ToString();
            }
            return result;
        }

        /// <summary>
        /// Same two-key lookup for the flex disk connection string. A found value is logged.
        /// </summary>
        private string GetRegFlexDiskConnectionString()
        {
            var raw = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "FlexDiskConnectionString", RegistryView.Default);
            raw = raw ?? _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileUnity", "FlexDiskConnectionString", RegistryView.Default);
            string result = null;
            if (raw != null)
            {
                _logManager?.WriteDebug($"found reg FlexDiskConnectionString {raw}");
                result = raw.ToString();
            }
            return result;
        }

        /// <summary>
        /// Treats any failure to check the file as "does not exist". It logs the message and then
        /// the full exception.
        /// </summary>
        private bool TryFileExists(string file)
        {
            try
            {
                return _fileSystem.File.Exists(file);
            }
            catch (Exception e)
            {
                //not a fatal problem but is a problem
                _logManager.WriteWarning("problem checking existence of file '" + file + "', " + e.GetType().Name + " " + e.Message);
                _logManager.WriteWarning(e);
                return false;
            }
        }
    }
}
