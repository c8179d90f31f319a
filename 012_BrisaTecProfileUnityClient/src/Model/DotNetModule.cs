/*
 * Converts a module-type name string into the matching TriggerPointModuleType value through a
 * lookup table of 35 members. Each key comes from the member's own ToString, so a key equals that
 * member's declared name, and renaming a member changes the string it accepts. The class is static
 * and, having no access modifier, internal to its assembly.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common;


namespace BrisaTec.ProfileUnity.Client.Model
{
    static class DotNetModule
    {
        /// <summary>
        /// Matching is exact and case-sensitive because the Dictionary uses the default string
        /// comparer: "DriveMapping" returns TriggerPointModuleType.DriveMapping, while
        /// "drivemapping" or " DriveMapping" fails. Unlike Enum.Parse, numeric strings such as "3"
        /// are not accepted, and enum members left out of the table cannot be returned. A null
        /// argument throws ArgumentNullException from ContainsKey rather than the
        /// KeyNotFoundException below.
        /// </summary>
        public static TriggerPointModuleType GetTriggerPointModuleTypeFromString(string moduleTypeString)
        {
            // The table is rebuilt on every call, allocating and filling 35 entries each time;
            // nothing is cached between calls. Add throws ArgumentException on a duplicate key, so
            // listing a member twice would make every call fail, not only calls for that name.
            var dictionary = new Dictionary<string, TriggerPointModuleType>();
            dictionary.Add(TriggerPointModuleType.AdministrativeTemplates.ToString(), TriggerPointModuleType.AdministrativeTemplates);
            dictionary.Add(TriggerPointModuleType.ApplicationLauncher.ToString(), TriggerPointModuleType.ApplicationLauncher);
            dictionary.Add(TriggerPointModuleType.AppRestrictions.ToString(), TriggerPointModuleType.AppRestrictions);
            dictionary.Add(TriggerPointModuleType.DriveMapping.ToString(), TriggerPointModuleType.DriveMapping);
            dictionary.Add(TriggerPointModuleType.EnvironmentVariables.ToString(), TriggerPointModuleType.EnvironmentVariables);
            dictionary.Add(TriggerPointModuleType.FileAssociations.ToString(), TriggerPointModuleType.FileAssociations);
            dictionary.Add(TriggerPointModuleType.FlexAppDia.ToString(), TriggerPointModuleType.FlexAppDia);
            dictionary.Add(TriggerPointModuleType.FlexAppUia.ToString(), TriggerPointModuleType.FlexAppUia);
            dictionary.Add(TriggerPointModuleType.FolderRedirection.ToString(), TriggerPointModuleType.FolderRedirection);
            dictionary.Add(TriggerPointModuleType.IniFiles.ToString(), TriggerPointModuleType.IniFiles);
            dictionary.Add(TriggerPointModuleType.InternetExplorer.ToString(), TriggerPointModuleType.InternetExplorer);
            dictionary.Add(TriggerPointModuleType.InternetProxy.ToString(), TriggerPointModuleType.InternetProxy);
            dictionary.Add(TriggerPointModuleType.Inventory.ToString(), TriggerPointModuleType.Inventory);
            dictionary.Add(TriggerPointModuleType.MapiProfiles.ToString(), TriggerPointModuleType.MapiProfiles);
            dictionary.Add(TriggerPointModuleType.MessageBoxes.ToString(), TriggerPointModuleType.MessageBoxes);
            dictionary.Add(TriggerPointModuleType.OfficeFileLocations.ToString(), TriggerPointModuleType.OfficeFileLocations);
            dictionary.Add(TriggerPointModuleType.OfficeOptions.ToString(), TriggerPointModuleType.OfficeOptions);
            dictionary.Add(TriggerPointModuleType.Outlook.ToString(), TriggerPointModuleType.Outlook);
            dictionary.Add(TriggerPointModuleType.Path.ToString(), TriggerPointModuleType.Path);
            dictionary.Add(TriggerPointModuleType.PortabilityRestore.ToString(), TriggerPointModuleType.PortabilityRestore);
            dictionary.Add(TriggerPointModuleType.PortabilitySave.ToString(), TriggerPointModuleType.PortabilitySave);
            dictionary.Add(TriggerPointModuleType.PrinterInstalls.ToString(), TriggerPointModuleType.PrinterInstalls);
            dictionary.Add(TriggerPointModuleType.Printers.ToString(), TriggerPointModuleType.Printers);
            dictionary.Add(TriggerPointModuleType.PrivilegeElevation.ToString(), TriggerPointModuleType.PrivilegeElevation);
            dictionary.Add(TriggerPointModuleType.ProfileCleanup.ToString(), TriggerPointModuleType.ProfileCleanup);
            dictionary.Add(TriggerPointModuleType.RdpClient.ToString(), TriggerPointModuleType.RdpClient);
            dictionary.Add(TriggerPointModuleType.Registry.ToString(), TriggerPointModuleType.Registry);
            dictionary.Add(TriggerPointModuleType.Shortcuts.ToString(), TriggerPointModuleType.Shortcuts);
            dictionary.Add(TriggerPointModuleType.ThinApp.ToString(), TriggerPointModuleType.ThinApp);
            dictionary.Add(TriggerPointModuleType.TimeSync.ToString(), TriggerPointModuleType.TimeSync);
            dictionary.Add(TriggerPointModuleType.TriggerPoints.ToString(), TriggerPointModuleType.TriggerPoints);
            dictionary.Add(TriggerPointModuleType.UserDefinedAliases.ToString(), TriggerPointModuleType.UserDefinedAliases);
            dictionary.Add(TriggerPointModuleType.UserDefinedScripts.ToString(), TriggerPointModuleType.UserDefinedScripts);
            dictionary.Add(TriggerPointModuleType.VirtualDisks.ToString(), TriggerPointModuleType.VirtualDisks);
            dictionary.Add(TriggerPointModuleType.WindowsOptions.ToString(), TriggerPointModuleType.WindowsOptions);
            // ContainsKey is checked first so a missing name skips the indexer and reaches the
            // throw below, whose message includes the input.
            if (dictionary.ContainsKey(moduleTypeString)) { return dictionary[moduleTypeString]; }
            // Unknown names end here: the message ends with the input string, e.g. input Foo gives
            // a message ending in ": Foo", so the caller can see which name failed.
            throw new KeyNotFoundException($"unexpected TriggerPointModuleType for GetModuleDotNetForString\u200B\u200B\u200B: " + moduleTypeString);
        }
    }
}
