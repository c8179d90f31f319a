/*
 * Rewrites the BrivoTra settings file from client settings, and reads single values and the disk
 * assignment list back out of it. Update loads the XML and overwrites the connection, disk mode
 * and multi-session values under userSettings. It then drops the whole assignments element,
 * rebuilds it from each group's assignments, and saves. Groups with no assignments instead write
 * their disk settings into the shared settings, so the last such group wins. The getters and
 * GetAssignments load the file afresh on every call, and the private SetSettingValue only changes
 * settings that already exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Framework.Logging;


namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public class BrivoTraExeConfig
    {
        public const string FileName = "BrivoTra.exe.config";

        /// <summary>
        /// Update stores this mode as DiskModeFlexDisk, so it does not reach the file through
        /// Update; the other disk mode values are written through unchanged.
        /// </summary>
        public const string DiskModeFlexDiskNoCSmonitor = "FlexDisk_NO_CSmonitor";
        public const string DiskModeFlexDisk = "FlexDisk";
        internal const string DiskModeVhd = "VHD";


        /// <summary>
        /// The file must exist and contain userSettings with a BrivoTra.Properties.Settings
        /// section, or Load or First throws before anything is written. A null clientSettings still
        /// rewrites the base settings as empty strings and removes every assignment without adding
        /// any. The optional logManager only receives debug output.
        /// </summary>
        public static void Update(ClientSettings clientSettings, string brivoTraExeConfigFile, string userToExclude, ILogManager logManager = null)
        {
            // This existence check only guards the raw-content debug dump; the Load below still
            // throws on a missing file.
            if (File.Exists(brivoTraExeConfigFile))
            {
                logManager?.WriteDebug($"initial raw file contents for : {brivoTraExeConfigFile}");
                logManager?.WriteDebug(File.ReadAllText(brivoTraExeConfigFile));
            }

            var xmlFile = XDocument.Load(brivoTraExeConfigFile);

            // The list holds the live setting elements of xmlFile, so values changed through it
            // are part of the document saved at the end.
            var settingsElements = xmlFile.Descendants("userSettings").First().Descendants($@"{"BrivoTra.Properties.Settings"}").First().Descendants("setting").ToList();


            #region base settings

            SetSettingValue(settingsElements, "MqConnectionString", clientSettings?.MqConnectionString ?? "", logManager);

            SetSettingValue(settingsElements, "FlexDiskHosts", clientSettings?.FlexDiskConnectionString ?? "", logManager);

            var diskMode = clientSettings?.DiskMode ?? "";
            // Example: FlexDisk_NO_CSmonitor is written as FlexDisk, while VHD or FlexDisk pass
            // through as they are.
            diskMode = diskMode == DiskModeFlexDiskNoCSmonitor ? DiskModeFlexDisk : diskMode;
            SetSettingValue(settingsElements, "DiskMode", diskMode, logManager);

            var multiSession = clientSettings?.MultiSession;
            // A null flag is written as an empty string, true as True and false as False; a group
            // without assignments may overwrite this value below.
            SetSettingValue(settingsElements, "MultiSession", multiSession.HasValue ? multiSession.GetValueOrDefault().ToString() : "", logManager);

            #endregion


            // Removing the old assignments first makes the list reflect only the current groups;
            // otherwise each Update would append its entries after those already in the file.
            ClearAssignments(xmlFile);

            if (clientSettings != null)
            {
                foreach (var profileDiskConfigGroup in clientSettings.Groups)
                {
                    var notifierAssignments = Translate(profileDiskConfigGroup);

                    // A group with no assignments writes into the shared VirtualDisk settings;
                    // with several such groups each overwrites the previous one, so the last of
                    // them in Groups is what gets saved.
                    if (notifierAssignments.Count == 0)
                    {
                        SetSettingValue(settingsElements, "VirtualDiskPath", profileDiskConfigGroup.VirtualDiskPath ?? "", logManager);

                        SetSettingValue(settingsElements, "VirtualDiskSizeInGB", profileDiskConfigGroup.VirtualDiskSizeInGb ?? "", logManager);

                        SetSettingValue(settingsElements, "VirtualDiskCompression", profileDiskConfigGroup.VirtualDiskCompression ?? "", logManager);

                        SetSettingValue(settingsElements, "VirtualDiskFormat", profileDiskConfigGroup.VirtualDiskFormat ?? "", logManager);

                        // This replaces the MultiSession value set from clientSettings above with
                        // the group's own string.
                        SetSettingValue(settingsElements, "MultiSession", profileDiskConfigGroup.MultiSession ?? "", logManager);
                    }
                    else
                    {
                        // Each assignment already carries its group's disk path, size,
                        // compression, format and multi-session values, copied in by Translate.
                        foreach (NotifierAssignment notifierAssignment in notifierAssignments)
                        {
                            logManager?.WriteDebug($"adding assignment for sid '{notifierAssignment.Sid}'");

                            AddAssignment(xmlFile, notifierAssignment);
                        }
                    }
                }
            }
            
            xmlFile.Save(brivoTraExeConfigFile);

            if (File.Exists(brivoTraExeConfigFile))
            {
                logManager?.WriteDebug($"final raw file contents for : {brivoTraExeConfigFile}");
                logManager?.WriteDebug(File.ReadAllText(brivoTraExeConfigFile));
            }
        }



        /// <summary>
        /// Reads every assignment element under any assignments element. An absent attribute gives
        /// null, and Path is the element's text, so an entry written by AddAssignment with a null
        /// Path reads back as an empty string.
        /// </summary>
        public static List<NotifierAssignment> GetAssignments(string brivoTraExeConfigFile)
        {
            var assignmentNodes = XDocument.Load(brivoTraExeConfigFile).Descendants("assignments").Descendants($@"{"assignment"}").ToList();
            
            var notifierAssignments = new List<NotifierAssignment>();


            foreach (var assignmentNode in assignmentNodes)
            {
                var notifierAssignment = new NotifierAssignment
                {                    
                    Sid = assignmentNode.Attribute("sid")?.Value,
                    Name = assignmentNode.Attribute("name")?.Value,
                    Kind = assignmentNode.Attribute("kind")?.Value,

                    Compression = assignmentNode.Attribute("compression")?.Value,
                    Size = assignmentNode.Attribute("size")?.Value,
                    Format = assignmentNode.Attribute("format")?.Value,
                    MultiSession = assignmentNode.Attribute("multisession")?.Value,
                    Path = assignmentNode.Value
                };
                

                notifierAssignments.Add(notifierAssignment);
            }


            return notifierAssignments;
        }


        /// <summary>
        /// Each getter reloads and reparses the file, returning null when the named setting is
        /// absent and throwing when the settings section is missing.
        /// </summary>
        public static string GetMqConnectionString(string brivoTraExeConfigFile)
        {
            var settingsNodes = XDocument.Load(brivoTraExeConfigFile).Descendants("userSettings").First().Descendants($@"{"BrivoTra.Properties.Settings"}").First().Descendants("setting").ToList();


            var retValue = GetSettingValue(settingsNodes, "MqConnectionString");

            return retValue;
        }


        public static string GetFlexDiskConnectionString(string brivoTraExeConfigFile)
        {
            var settingsNodes = XDocument.Load(brivoTraExeConfigFile).Descendants("userSettings").First().Descendants($@"{"BrivoTra.Properties.Settings"}").First().Descendants("setting").ToList();


            var retValue = GetSettingValue(settingsNodes, "FlexDiskHosts");

            return retValue;
        }


        public static string GetDiskMode(string brivoTraExeConfigFile)
        {
            var settingsNodes = XDocument.Load(brivoTraExeConfigFile).Descendants("userSettings").First().Descendants($@"{"BrivoTra.Properties.Settings"}").First().Descendants("setting").ToList();


            var retValue = GetSettingValue(settingsNodes, "DiskMode");

            return retValue;
        }


        public static string GetVirtualDiskPath(string brivoTraExeConfigFile)
        {
            var settingsNodes = XDocument.Load(brivoTraExeConfigFile).Descendants("userSettings").First().Descendants($@"{"BrivoTra.Properties.Settings"}").First().Descendants("setting").ToList();


            var retValue = GetSettingValue(settingsNodes, "VirtualDiskPath");

            return retValue;
        }



        /// <summary>
        /// Only the first assignments element is removed; AddAssignment then creates a fresh one
        /// under the root.
        /// </summary>
        private static void ClearAssignments(XDocument xmlFile)
        {
            var assignmentsElement = xmlFile.Descendants("assignments").FirstOrDefault();

            assignmentsElement?.Remove();
        }

        /// <summary>
        /// Only updates a setting that already exists; an absent name is logged and skipped, not
        /// added. A matching setting without a value child makes First throw. A null value is
        /// stored as an empty string.
        /// </summary>
        private static void SetSettingValue(IEnumerable<XElement> settingsElements, string settingName, string value, ILogManager logManager)
        {
            var settingNode = settingsElements?.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == settingName);

            if (settingNode == null)
            {
                logManager?.WriteDebug($"could not find '{settingName}', will not set");                
                return;
            }

            settingNode = settingNode.Descendants("value").First();

            var settingValue = (value ?? "");

            logManager?.WriteDebug($"setting '{settingName}' to '{value}'");
            settingNode.Value = settingValue;
        }

        /// <summary>
        /// Takes the first setting whose name attribute equals settingName exactly, case included,
        /// and returns its value text, or null when nothing matches.
        /// </summary>
        private static string GetSettingValue(IEnumerable<XElement> settingsElements, string settingName)
        {
            var settingNode = settingsElements.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == settingName);

            if (settingNode == null)                            
                return null;            

            settingNode = settingNode.Descendants("value").First();

            return settingNode.Value;
        }


        /// <summary>
        /// Creates the assignments element under the document root when it is absent, as it is on
        /// the first call after ClearAssignments, so all assignments from one Update share one
        /// element.
        /// </summary>
        private static void AddAssignment(XDocument xmlFile, NotifierAssignment notifierAssignment)
        {
            var assignmentsElement = xmlFile.Descendants("assignments").FirstOrDefault();

            if (assignmentsElement == null)
            {
                assignmentsElement = new XElement("assignments");
                xmlFile.Root?.Add(assignmentsElement);
            }


            var assignmentElement = new XElement("assignment");


            // Attributes are added only for non-empty values, so an empty Kind or Size is omitted
            // and GetAssignments later reads it back as null rather than an empty string.
            if (!string.IsNullOrEmpty(notifierAssignment.Kind))
            {
                assignmentElement.Add(new XAttribute("kind", notifierAssignment.Kind));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.Sid))
            {
                assignmentElement.Add(new XAttribute("sid", notifierAssignment.Sid));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.Name))
            {
                assignmentElement.Add(new XAttribute("name", notifierAssignment.Name));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.Compression))
            {
                assignmentElement.Add(new XAttribute("compression", notifierAssignment.Compression));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.Size))
            {
                assignmentElement.Add(new XAttribute("size", notifierAssignment.Size));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.Format))
            {
                assignmentElement.Add(new XAttribute("format", notifierAssignment.Format));
            }


            if (!string.IsNullOrEmpty(notifierAssignment.MultiSession))
            {
                assignmentElement.Add(new XAttribute("multisession", notifierAssignment.MultiSession));
            }


            // The disk path is stored as the element's text rather than as an attribute; null
            // becomes empty text.
            assignmentElement.Value = notifierAssignment.Path ?? "";

            assignmentsElement.Add(assignmentElement);
        }

        /// <summary>
        /// Produces one entry per assignment in the group: Sid, Name and Kind come from the
        /// assignment, the disk values from the group. Example: a group with path P and two
        /// assignments yields two entries that both have Path P. An empty Assignments collection
        /// gives an empty list, which sends Update down the shared-settings branch.
        /// </summary>
        private static List<NotifierAssignment> Translate(ProfileDiskConfigGroup profileDiskConfigGroup)
        {
            return profileDiskConfigGroup.Assignments.Select(assignment =>
                new NotifierAssignment
                {                                        
                    Sid = assignment.Sid, 
                    Name = assignment.Name,
                    Kind = assignment.Kind, 
                    
                    Compression = profileDiskConfigGroup.VirtualDiskCompression, 
                    Size = profileDiskConfigGroup.VirtualDiskSizeInGb,                    
                    Format = profileDiskConfigGroup.VirtualDiskFormat, 
                    Path = profileDiskConfigGroup.VirtualDiskPath, 
                    MultiSession = profileDiskConfigGroup.MultiSession
                })                
                .ToList();                                                
        }
    }
}
