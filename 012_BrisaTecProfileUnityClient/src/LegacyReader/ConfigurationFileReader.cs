using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module;
using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.AzureCommon;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    /// <summary>
    /// An reader of settings files
    /// </summary>
    class ConfigurationFileReader : IConfigurationFileReader
    {

        #region Double Quote Hack
 
        /// <summary>
        /// A placeholder string for the double quote hack.
        /// </summary>
        internal const string PlaceholderForADoubleQuoteHackIMeanToken = "41527175-98F9-47A8-BDE7-A2663D473028";
 
				#endregion
        #region Return Hack
 
        /// <summary>
        /// A placeholder string for the return hack.
        /// </summary>
        public const string PlaceholderForAReturnHackIMeanToken = "D64E024A-54AE-41DB-9E92-E9C546721462";
 
				#endregion

        #region Private fields

        /// <summary>
        /// The log object for this class.
        /// </summary>
        private readonly ILogManager _logManager;

        /// <summary>
        /// Holds the SettingsManager.
        /// </summary>
        private readonly ISettingsManager _settingsManager;

        private readonly IUserDefinedAliasModule _userDefinedAliasModule;

        private readonly ICloudFileSystemReadOnly _fileSystem;

        private readonly BrisaTec.ProfileUnity.AzureCommon.IAzureTenants _azureTenants;

        #endregion

        #region Ctor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingsManager"></param>
        /// <param name="userDefinedAliasModule"></param>
        /// <param name="logManager"></param>
        /// <param name="fileSystem"></param>
        public ConfigurationFileReader(ISettingsManager settingsManager, IUserDefinedAliasModule userDefinedAliasModule, ILogManager logManager, ICloudFileSystemReadOnly fileSystem, IAzureTenants azureTenants)
        {
            _settingsManager = settingsManager;
            _userDefinedAliasModule = userDefinedAliasModule;
            _logManager = logManager;
            _fileSystem = fileSystem;
            _azureTenants = azureTenants;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the configuration file contents.
        /// </summary>
        /// <param name="configurationFileContents">The configuration file contents.</param>
        /// <param name="configurationFileContentsRaw">The configuration file contents with no replacements.</param>
        /// <returns></returns>
        [Log]
        public virtual Client.Common.Model.Configuration Read(string configurationFileContents, string configurationFileContentsRaw = null)
        {
            // so we can read the legacy ini file
            configurationFileContents = ReplaceChr34(configurationFileContents);
            configurationFileContents = ReplaceCrLf(configurationFileContents);

            // Blank lines are dropped by the split, so line indexes used later (such as the header
            // lines read by ParseVersion and the global settings readers) count only non-empty
            // lines.
            string[] configFileLines = configurationFileContents.Split(new[] { "\r\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // so we can read the contents without the hacks. This is used for the log file path.
            string configurationFileContentsRawHacked = ReplaceChr34(configurationFileContentsRaw ?? "");
            configurationFileContentsRawHacked = ReplaceCrLf(configurationFileContentsRawHacked);

            // When no raw contents are passed, this produces an empty array rather than null.
            string[] configFileLinesRaw = configurationFileContentsRawHacked.Split(new[] { "\r\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // The header is logged only when there is at least one line; the loop below logs at
            // most the first 9 lines and stops short on shorter files.
            if (configFileLines != null && configFileLines.Length > 0)
            {
                _logManager.WriteDebug("ini header:");
            }
            // limit logging to the first 9 lines
            for (int i = 0; i < 9; i++)
            {
                if (configFileLines != null && configFileLines.Length > i)
                {
                    _logManager.WriteDebug(configFileLines[i]);
                }
            }

            Client.Common.Model.Configuration configuration = new Client.Common.Model.Configuration();

            // Filters are needed by multiple functions so read Filters first
            configuration.Filters = new FilterReader(configFileLines, configuration).Parse();

            // Only filters that carry a tenant id are handed to the tenant list, and this list is
            // replaced on every read rather than added to.
            _azureTenants.AzureTenantList = configuration.Filters
                .Where(x => !string.IsNullOrEmpty(x.AzureSettingsGraphBuilder?.TenantId))
                .Select(x => x.AzureSettingsGraphBuilder).ToList();

            // A filter that uses the Azure or Entra ID condition but has no tenant id is logged as
            // an error and still kept in the configuration.
            foreach (var filter in configuration.Filters.Where(x => x.FilterRules.Any(y => y.ConditionType == FilterConditionType.AzureGroupMembership && string.IsNullOrEmpty(x.AzureSettingsGraphBuilder?.TenantId))))
            {
                _logManager.WriteError($"Azure/Entra ID (filter condition 79) is missing the filter_secret for Filter name {filter.Name}");
            }

            // Global Settings must be read second
            new GlobalSettingsReader(configFileLines, configuration, configFileLinesRaw).Parse();

            // Filters and global settings above are parsed from the lines before alias
            // replacement; only the readers from here on see the replaced text.
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.UserDefinedAliases))
            {
                new UserDefinedAliasReader(configFileLines, configuration).Parse();
                _userDefinedAliasModule.Load(configuration.UserDefinedAliases);
                
                // A null result leaves both the contents and the already split lines unchanged, so
                // parsing continues on the text without alias replacement.
                var hackedConfigurationFileContents = _userDefinedAliasModule.Replace(configurationFileContents);

                if (hackedConfigurationFileContents != null)
                {
                    // if the user defined alias is causing wild havok to parsing the file set to the old file.
                    configurationFileContents = hackedConfigurationFileContents;
                    // The lines are split again so that every later reader, including
                    // ParseVersion, works on the replaced text.
                    configFileLines = hackedConfigurationFileContents.Split(new[] { "\r\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            // inspect the first line to determine if this is a legacy ini
            if (configFileLines != null && configFileLines.Length > 0)
            {
                // file versions are stored in each file
                configuration.Version = ParseVersion(configFileLines[0]);
            }



            // All of these can run in parallel now. It could be a conditional parallel if we want. It would need to take into account PS module and GPO modules. NOT GPO GUI & Console
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FlexAppDIA))
            {
                // FlexAppDia must stay ahead of the readers below because it also attaches package
                // assignments to the FlexAppDia list it has just filled.
                new FlexAppDiaReader(configFileLines, configuration, _fileSystem).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.PortabilitySettings))
            {
                new PortabilityReader(configFileLines, configuration).Parse(_logManager);
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.RDPClient))
            {
                new RdpClientReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.PrivilegeElevation))
            {
                new PrivilegeElevationReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.ProfileCleanup))
            {
                new ProfileCleanupReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.UserDefinedScripts))
            {
                // This reader also takes the whole contents, after any alias replacement, besides
                // the split lines.
                new UserDefinedScriptReader(configFileLines, configurationFileContents, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FlexAppUIA))
            {
                new FlexAppUiaReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.VirtualDisks))
            {
                new VirtualDiskReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.ApplicationLauncher))
            {
                new ApplicationLauncherReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.DriveMapping))
            {
                new DriveMappingReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.EnvironmentVariables))
            {
                new EnvironmentVariableReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FolderRedirection))
            {
                new FolderRedirectionReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.INIFiles))
            {
                new IniFileReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.InternetExplorer))
            {
                new InternetExplorerReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.InternetProxy))
            {
                new InternetProxyReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Inventory))
            {
                new InventoryReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.MAPIProfiles))
            {
                new MapiProfileReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.MessageBoxes))
            {
                new MessageBoxReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.OfficeFileLocations))
            {
                new OfficeFileLocationReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.OfficeOptions))
            {
                new OfficeOptionReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Outlook))
            {
                new OutlookReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Path))
            {
                new PathReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.PrinterInstalls))
            {
                new PrinterInstallReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Printers))
            {
                new PrinterReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Registry))
            {
                new RegistryReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.RegistryRedirection))
            {
                new RegistryRedirectionReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.Shortcuts))
            {
                new ShortcutReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.ThinApp))
            {
                new ThinAppReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.TimeSync))
            {
                new TimeSyncReader(configFileLines, configuration).Parse();
            }
            // moved Windows global out of a module to its own module
            new WindowsOptionReader(configFileLines, configuration).Parse();
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.TriggerPoints))
            {
                new TriggerPointsReader(configFileLines, configuration).Parse();
            }            
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.AppRestrictions))
            {
                new AppRestrictionsReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.DesktopStartMenus))
            {
                new DesktopStartMenusReader(configFileLines, configuration).Parse();
            }
            // One reader serves both module flags, so it runs if either of them is allowed.
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FileAssociations) || CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FileAssociations))
            {
                new FileAssociationsReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.AdministrativeTemplate))
            {
                new AdministrativeTemplateReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.AppstreamApps))
            {
                new AppstreamAppsReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.MsixApps))
            {
                new MsixAppsReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.AppVApps))
            {
                new AppvAppsReader(configFileLines, configuration).Parse();
            }
            if (CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module.FlexAppOnes))
            {
                new FlexAppOnesReader(configFileLines, configuration).Parse();
            }
            return configuration;
        }
        #endregion

        /// <summary>
        /// Determines whether a module can run based on the run mode of the client,
        /// but does not guarantee the module will or will not run.
        /// </summary>
        /// <param name="module">The module to consider.</param>
        /// <returns><c>true</c> if the module can run under the current run mode, otherwise <c>false</c></returns>
        private bool CanRunModule(global::BrisaTec.ProfileUnity.Client.Model.Module module)
        {
            // AllModules in the run mode settings allows every module, whatever the requested
            // module is.
            return _settingsManager.Module.Contains(global::BrisaTec.ProfileUnity.Client.Model.Module.All) ||
                _settingsManager.Module.Contains(module);
        }


        #region Version Recognition
        /// <summary>
        /// Accepts a line that is expected to be the Line 0 of a ProfileUnity ini file, and determine the version information.
        /// </summary>
        /// <param name="lineZero">The line containing the Line 0 of a ProfileUnity ini file.</param>
        /// <returns></returns>
        internal static Version ParseVersion(string lineZero)
        {
            // start with empty version
            if (string.IsNullOrEmpty(lineZero))
            {
                return new Version(0, 0, 0, 0);
            }

            string line = "";
            // Two header spellings are accepted: one with trademark symbols and one with the (TM)
            // text form.
            if (lineZero.StartsWith("; ProfileUnity™ - User Profiles Simplified™ "))
            {
                line = lineZero.Replace("; ProfileUnity™ - User Profiles Simplified™ ", "");
            }
            else if (lineZero.StartsWith("; ProfileUnity(TM) - User Profiles Simplified (TM) "))
            {
                line = lineZero.Replace("; ProfileUnity(TM) - User Profiles Simplified (TM) ", "");
            }
            else
            {
                // the .ini did not start with a date stamp, so this isn't a ProfileUnity ini
                return new Version(0, 0, 0, 0);
            }
            var pieces = line.Split(' ');
            // At least two space-separated words must follow the prefix; only the first word is
            // used as the version. For example, "8.0.1 build" gives 8.0.1.
            if (pieces.Length < 2)
            {
                return new Version(0, 0, 0, 0);
            }

            // Version throws if the first word is not a valid dotted version string.
            return new Version(pieces[0]);
        }
        #endregion

        #region Hacking
        /// <summary>
        /// We need to replace chr(34) concatenations with a placeholder token, a hack discovered from a legacy ini file.
        /// </summary>
        /// <param name="configurationFileContents">The configuration file contents.</param>
        protected virtual string ReplaceChr34(string configurationFileContents)
        {
            // replace any chr(34) concatenation with the placeholder token
            string modifiedContents = configurationFileContents.Replace("\" + chr(34) + \"", PlaceholderForADoubleQuoteHackIMeanToken);
            // The full form with quotes on both sides is replaced first; otherwise the shorter
            // one-sided patterns would match part of it and leave stray quote characters.
            modifiedContents = modifiedContents.Replace("chr(34) + \"", "\"" + ConfigurationFileReader.PlaceholderForADoubleQuoteHackIMeanToken);
            // The quote that the concatenation operator had closed is put back next to the token
            // so the value keeps its quoting.
            modifiedContents = modifiedContents.Replace("\" + chr(34)", ConfigurationFileReader.PlaceholderForADoubleQuoteHackIMeanToken + "\"");

            return modifiedContents;
        }

        /// <summary>
        /// We need to replace @CRLF concatenations with a placeholder token, a hack discovered from a legacy ini file.
        /// </summary>
        /// <param name="configurationFileContents">The configuration file contents.</param>
        protected virtual string ReplaceCrLf(string configurationFileContents)
        {
            string modifiedContents = configurationFileContents.Replace("\" + @CRLF + \"", PlaceholderForAReturnHackIMeanToken);
            modifiedContents = modifiedContents.Replace("@CRLF + \"", "\"" + ConfigurationFileReader.PlaceholderForAReturnHackIMeanToken);
            // This pattern has no space between + and @CRLF, so the form with a space is not
            // matched here.
            modifiedContents = modifiedContents.Replace("\" +@CRLF", ConfigurationFileReader.PlaceholderForAReturnHackIMeanToken + "\"");

            return modifiedContents;
        }



        #endregion

    }
}
