/*
 * Aggregates one complete configuration: file identity fields, log and filter settings, and one
 * list per module kind, grouped into the two module regions. The constructor gives each of the 41
 * IList properties its own empty List and creates fresh Options and Version objects, so a newly
 * built object can be enumerated or added to without null checks. Single Filter references such as
 * Filter, LogFilter and FlexappCacheThrottleFilter are not created and start null. Every list has
 * a public setter, so a caller can replace any list, including with null, after construction.
 */
using BrisaTec.ProfileUnity.AzureCommon;
using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class Configuration
    {
        /// <summary>
        /// The assignment order here differs from the property order but has no effect, since each
        /// line is independent. A new list property needs a matching line here, otherwise it alone
        /// starts null and a foreach over it throws NullReferenceException.
        /// </summary>
        public Configuration()
        {
            Filters = new List<Filter>();

            PrivilegeElevations = new List<PrivilegeElevation>();

            AppstreamApps = new List<AppstreamApp>();
            AppvApps = new List<AppvApp>();
            MsixApps = new List<MsixApp>();
            FlexAppUias = new List<FlexAppUia>();
            FlexAppDias = new List<FlexAppDia>();
            FlexAppOnes = new List<FlexAppOne>();
            VirtualDisks = new List<VirtualDisk>();
            PortabilitySettings = new List<PortabilitySetting>();
            ProfileCleanups = new List<ProfileCleanup>();
            UserDefinedAliases = new List<UserDefinedAlias>();
            UserDefinedScripts = new List<UserDefinedScript>();
            ApplicationLaunchers = new List<ApplicationLauncher>();
            DriveMappings = new List<DriveMapping>();
            EnvironmentVariables = new List<EnvironmentVariable>();
            FolderRedirections = new List<FolderRedirection>();
            IniFiles = new List<IniFile>();
            InternetExplorers = new List<InternetExplorer>();
            InternetProxies = new List<InternetProxy>();
            Inventories = new List<Inventory>();
            MapiProfiles = new List<MapiProfile>();
            MessageBoxes = new List<MessageBox>();
            OfficeFileLocations = new List<OfficeFileLocation>();
            OfficeOptions = new List<OfficeOption>();
            Outlooks = new List<Outlook>();
            Paths = new List<Path>();
            Printers = new List<Printer>();
            PrinterInstalls = new List<PrinterInstall>();
            RdpClients = new List<RdpClient>();
            Registries = new List<Registry>();
            RegistryRedirections = new List<RegistryRedirection>();
            AdministrativeTemplateRegistries = new List<AdministrativeTemplateRegistry>();
            Shortcuts = new List<Shortcut>();
            ThinApps = new List<ThinApp>();
            TimeSyncs = new List<TimeSync>();
            WindowsOptions = new List<WindowsOption>();
            TriggerPoints = new List<TriggerPoint>();
            ApplicationRestrictions = new List<ApplicationRestriction>();
            DesktopStartMenus = new List<DesktopStartMenu>();
            FileAssociations = new List<FileAssociation>();

            Options = new Options();
            Version = new Version();
        }

        /// <summary>
        /// These three, like the log members below, are not virtual, so a subclass overriding the
        /// virtual members cannot intercept them; the hash is stored as given and is not computed
        /// from the path here.
        /// </summary>
        public string FileName { get; set; }

        public string FileNameAndPath { get; set; }

        public string FileNameAndPathHash { get; set; }

        public virtual string Name { get; set; }

        public virtual string Comments { get; set; }

        public virtual CompressionType CompressionType { get; set; }

        public virtual string GroupName { get; set; }

        public virtual bool EnableFilter { get; set; }

        public virtual bool RequireGroupMembership { get; set; }

        public virtual bool DisableGroupTokenCache { get; set; }

        /// <summary>
        /// LogFilterId and LogFilter are independent properties; setting one does not update the
        /// other, and nothing in this class keeps them in step.
        /// </summary>
        public string LogFilterId { get; set; }

        public Filter LogFilter { get; set; }

        public bool EnableLogFilter { get; set; }

        public string LogPath { get; set; }

        /// <summary>
        /// LogPath and LogPathRaw are two separate strings with no conversion between them in this
        /// class.
        /// </summary>
        public string LogPathRaw { get; set; }

        public virtual ConfigurationLogLevelType LogLevel { get; set; }

        public virtual bool LegacyMode { get; set; }

        /// <summary>
        /// An int that is 0 when unset; no range is enforced here, so negative values are accepted.
        /// </summary>
        public virtual int PortabilityRetention { get; set; }

        public virtual bool EnableCloaking { get; set; }

        public virtual bool EnableCacheThrottle { get; set; }

        public virtual Filter FlexappCacheThrottleFilter { get; set; }

        /// <summary>
        /// A decimal with no bounds check, 0 when unset.
        /// </summary>
        public virtual decimal FlexappCacheThrottleTarget { get; set; }

        public virtual bool ApplicationPreservationMode { get; set; }

        public virtual bool EnableFlexAppSystrayUtility { get; set; }

        /// <summary>
        /// Held as a single string; no splitting into separate paths happens in this class.
        /// </summary>
        public virtual string FlexAppDiaAndPortabilitySecondaryPaths { get; set; }

        public virtual Version Version { get; set; }

        /// <summary>
        /// Non-nullable, so an unset date is DateTime.MinValue rather than null.
        /// </summary>
        public virtual DateTime DateCreated { get; set; }

        public virtual DateTime DateLastModified { get; set; }

        /// <summary>
        /// Starts null, unlike the Filters list, which the constructor creates.
        /// </summary>
        public virtual Filter Filter { get; set; }

        public virtual IList<Filter> Filters { get; set; }

        #region M2 modules

        public virtual IList<AppstreamApp> AppstreamApps { get; set; }

        public virtual IList<AppvApp> AppvApps { get; set; }

        public virtual IList<MsixApp> MsixApps { get; set; }

        public virtual IList<PrivilegeElevation> PrivilegeElevations { get; set; }

        public virtual IList<FlexAppUia> FlexAppUias { get; set; }

        public virtual IList<FlexAppDia> FlexAppDias { get; set; }

        public virtual IList<FlexAppOne> FlexAppOnes { get; set; }

        public virtual IList<VirtualDisk> VirtualDisks { get; set; }

        public virtual IList<PortabilitySetting> PortabilitySettings { get; set; }

        public virtual IList<ProfileCleanup> ProfileCleanups { get; set; }

        public virtual IList<UserDefinedAlias> UserDefinedAliases { get; set; }

        public virtual IList<UserDefinedScript> UserDefinedScripts { get; set; }

        #endregion

        #region M1 modules

        public virtual IList<ApplicationLauncher> ApplicationLaunchers { get; set; }

        public virtual IList<DriveMapping> DriveMappings { get; set; }

        public virtual IList<EnvironmentVariable> EnvironmentVariables { get; set; }

        public virtual IList<FolderRedirection> FolderRedirections { get; set; }

        public virtual IList<IniFile> IniFiles { get; set; }

        public virtual IList<InternetExplorer> InternetExplorers { get; set; }

        public virtual IList<InternetProxy> InternetProxies { get; set; }

        public virtual IList<Inventory> Inventories { get; set; }

        public virtual IList<MapiProfile> MapiProfiles { get; set; }

        public virtual IList<MessageBox> MessageBoxes { get; set; }

        public virtual IList<OfficeFileLocation> OfficeFileLocations { get; set; }

        public virtual IList<OfficeOption> OfficeOptions { get; set; }

        public virtual IList<Outlook> Outlooks { get; set; }

        public virtual IList<Path> Paths { get; set; }

        public virtual IList<Printer> Printers { get; set; }

        public virtual IList<PrinterInstall> PrinterInstalls { get; set; }

        public virtual IList<RdpClient> RdpClients { get; set; }

        public virtual IList<Registry> Registries { get; set; }

        public virtual IList<RegistryRedirection> RegistryRedirections { get; set; }

        public virtual IList<AdministrativeTemplateRegistry> AdministrativeTemplateRegistries { get; set; }

        public virtual IList<Shortcut> Shortcuts { get; set; }

        public virtual IList<ThinApp> ThinApps { get; set; }

        public virtual IList<TimeSync> TimeSyncs { get; set; }

        public virtual IList<WindowsOption> WindowsOptions { get; set; }

        public virtual IList<TriggerPoint> TriggerPoints { get; set; }

        public virtual IList<ApplicationRestriction> ApplicationRestrictions { get; set; }

        public virtual IList<DesktopStartMenu> DesktopStartMenus { get; set; }

        public virtual IList<FileAssociation> FileAssociations { get; set; }
        #endregion
 
        /// <summary>
        /// Created in the constructor, so it is non-null unless a caller replaces it.
        /// </summary>
        public virtual Options Options { get; set; }
    }
}
