/*
 * Converts the text name of a trigger point module type back into its TriggerPointModuleType
 * value. It looks the string up in a table keyed on each listed member's own ToString output, and
 * throws when the name is not in that table.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Model;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Model
{
    /// <summary>
    /// Holds no state. The single method rebuilds its lookup table on every call, so each
    /// conversion costs one full dictionary build of the listed members.
    /// </summary>
    internal static class DotNetModule
    {
        /// <summary>
        /// Matching is exact and case-sensitive, because the dictionary uses the default string
        /// comparer. "DriveMapping" returns TriggerPointModuleType.DriveMapping, while
        /// "drivemapping" or " DriveMapping" fall through to the exception. A null argument makes
        /// ContainsKey throw ArgumentNullException before the custom message is built.
        /// </summary>
        public static TriggerPointModuleType GetTriggerPointModuleTypeFromString(string moduleTypeString)
        {
            // Keys come from ToString on the enum values themselves, so renaming a member also
            // renames the string it accepts. A member not written into this list is rejected even
            // if the enum defines it, so a new module type needs a line here too.
            var dict = new Dictionary<string, TriggerPointModuleType>()
            {
                { TriggerPointModuleType.AdministrativeTemplates.ToString(), TriggerPointModuleType.AdministrativeTemplates},
                { TriggerPointModuleType.ApplicationLauncher.ToString(), TriggerPointModuleType.ApplicationLauncher},
                { TriggerPointModuleType.AppRestrictions.ToString(), TriggerPointModuleType.AppRestrictions},
                { TriggerPointModuleType.DriveMapping.ToString(), TriggerPointModuleType.DriveMapping},
                { TriggerPointModuleType.EnvironmentVariables.ToString(), TriggerPointModuleType.EnvironmentVariables},
                { TriggerPointModuleType.FileAssociations.ToString(), TriggerPointModuleType.FileAssociations},
                { TriggerPointModuleType.FlexAppDia.ToString(), TriggerPointModuleType.FlexAppDia},
                { TriggerPointModuleType.FlexAppUia.ToString(), TriggerPointModuleType.FlexAppUia},
                { TriggerPointModuleType.FolderRedirection.ToString(), TriggerPointModuleType.FolderRedirection},
                { TriggerPointModuleType.IniFiles.ToString(), TriggerPointModuleType.IniFiles},
                { TriggerPointModuleType.InternetExplorer.ToString(), TriggerPointModuleType.InternetExplorer},
                { TriggerPointModuleType.InternetProxy.ToString(), TriggerPointModuleType.InternetProxy},
                { TriggerPointModuleType.Inventory.ToString(), TriggerPointModuleType.Inventory},
                { TriggerPointModuleType.MapiProfiles.ToString(), TriggerPointModuleType.MapiProfiles},
                { TriggerPointModuleType.MessageBoxes.ToString(), TriggerPointModuleType.MessageBoxes},
                { TriggerPointModuleType.OfficeFileLocations.ToString(), TriggerPointModuleType.OfficeFileLocations},
                { TriggerPointModuleType.OfficeOptions.ToString(), TriggerPointModuleType.OfficeOptions},
                { TriggerPointModuleType.Outlook.ToString(), TriggerPointModuleType.Outlook},
                { TriggerPointModuleType.Path.ToString(), TriggerPointModuleType.Path},
                { TriggerPointModuleType.PortabilityRestore.ToString(), TriggerPointModuleType.PortabilityRestore},
                { TriggerPointModuleType.PortabilitySave.ToString(), TriggerPointModuleType.PortabilitySave},
                { TriggerPointModuleType.PrinterInstalls.ToString(), TriggerPointModuleType.PrinterInstalls},
                { TriggerPointModuleType.Printers.ToString(), TriggerPointModuleType.Printers},
                { TriggerPointModuleType.PrivilegeElevation.ToString(), TriggerPointModuleType.PrivilegeElevation},
                { TriggerPointModuleType.ProfileCleanup.ToString(), TriggerPointModuleType.ProfileCleanup},
                { TriggerPointModuleType.RdpClient.ToString(), TriggerPointModuleType.RdpClient},
                { TriggerPointModuleType.Registry.ToString(), TriggerPointModuleType.Registry},
                { TriggerPointModuleType.Shortcuts.ToString(), TriggerPointModuleType.Shortcuts},
                { TriggerPointModuleType.ThinApp.ToString(), TriggerPointModuleType.ThinApp},
                { TriggerPointModuleType.TimeSync.ToString(), TriggerPointModuleType.TimeSync},
                { TriggerPointModuleType.TriggerPoints.ToString(), TriggerPointModuleType.TriggerPoints},
                { TriggerPointModuleType.UserDefinedAliases.ToString(), TriggerPointModuleType.UserDefinedAliases},
                { TriggerPointModuleType.UserDefinedScripts.ToString(), TriggerPointModuleType.UserDefinedScripts},
                { TriggerPointModuleType.VirtualDisks.ToString(), TriggerPointModuleType.VirtualDisks},
                { TriggerPointModuleType.WindowsOptions.ToString(), TriggerPointModuleType.WindowsOptions},

            };

            // Checking first lets an unknown name raise a KeyNotFoundException whose message
            // carries this method's own text followed by the offending input.
            if (dict.ContainsKey(moduleTypeString))
            {
                // Cannot miss, since the dictionary is local and unchanged since the ContainsKey
                // check above.
                return dict[moduleTypeString];
            }
            else
                throw new KeyNotFoundException("unexpected TriggerPointModuleType for GetModuleDotNetForString\u200B\u200B\u200B: " + moduleTypeString);

        }
    }
}
