/*
 * Reads and edits VirtFsService.exe.config XML files, where each setting is a setting element with
 * a name attribute under applicationSettings/VirtFsService.Properties.Settings. Public methods
 * come in pairs. The overload without a path writes both the x86 and x64 files from IAppPaths, or
 * reads only the x86 file. The path overload loads the file with XDocument, collects the setting
 * elements and passes them to one of four private helpers. Scalar settings are stored as text in a
 * value element, and list settings as string children of value/ArrayOfString. A missing file is
 * logged as a warning and skipped.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    /// <summary>
    /// class handles reading, writing to the VirtFsService.exe.config files
    /// </summary>
    public class VirtFsServiceExeConfig : IVirtFsServiceExeConfig
    {
        /// <summary>
        /// Supplies the default x86 and x64 config paths used by the overloads that take no file
        /// argument.
        /// </summary>
        private readonly IAppPaths _appPaths;
        /// <summary>
        /// Receives the warning and debug messages; missing files and missing settings are reported
        /// here rather than thrown.
        /// </summary>
        private readonly ILogManager _logManager;

        public VirtFsServiceExeConfig(IAppPaths appPaths, ILogManager logManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
        }

        /// <summary>
        /// Updates x86 first, then x64. The path overload has no catch, so an exception on the x86
        /// file leaves the x64 file unchanged.
        /// </summary>
        public void UpdateAppstreamMode(bool appstreamMode)
        {
            UpdateAppstreamMode(_appPaths.VirtFsServiceExeConfigx86, appstreamMode);
            UpdateAppstreamMode(_appPaths.VirtFsServiceExeConfigx64, appstreamMode);
        }

        [Log(Args=true)]
        public virtual void UpdateAppstreamMode(string file, bool appstreamMode)
        {
            // A missing file is only logged, so the caller sees the call finish normally.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("could not find file " + file);
                return;
            }
            var xDoc = XDocument.Load(file);
            // First() throws InvalidOperationException when applicationSettings or
            // VirtFsService.Properties.Settings is absent, and nothing in this method catches it.
            var xElements = xDoc.Descendants("applicationSettings").First().Descendants("VirtFsService.Properties.Settings").First().Descendants("setting").ToList();
            // bool.ToString() writes "True" or "False". If no setting named AppstreamMode exists,
            // the helper only logs a warning, and the document is still saved.
            SetSettingValue(xElements, "AppstreamMode", appstreamMode.ToString());
            xDoc.Save(file);
        }

        public void UpdateOneDriveHandlerEnabled(bool oneDriveHandlerEnabled)
        {
            UpdateOneDriveHandlerEnabled(_appPaths.VirtFsServiceExeConfigx86, oneDriveHandlerEnabled);
            UpdateOneDriveHandlerEnabled(_appPaths.VirtFsServiceExeConfigx64, oneDriveHandlerEnabled);
        }

        [Log(Args = true)]
        public virtual void UpdateOneDriveHandlerEnabled(string file, bool oneDriveHandlerEnabled)
        {
            // The whole load, edit and save runs as a delegate passed to Retry.Action. The early
            // return on a missing file ends that run normally.
            Retry.Action(_logManager, 12, 5000, true, () =>
            {
                if (!File.Exists(file))
                {
                    _logManager.WriteWarning("could not find file " + file);
                    return;
                }
                // An InvalidOperationException from First() on a config without the expected
                // sections is logged and swallowed inside the delegate, so it never reaches
                // Retry.Action. Other exceptions, such as an IOException from Load or Save, leave
                // the delegate.
                try
                {
                    var xDoc = XDocument.Load(file);
                    var xElements = xDoc.Descendants("applicationSettings").First().Descendants("VirtFsService.Properties.Settings").First().Descendants("setting").ToList();
                    SetSettingValue(xElements, "OneDriveHandlerEnabled", oneDriveHandlerEnabled.ToString());
                    xDoc.Save(file);
                }
                catch (InvalidOperationException e)
                {
                    _logManager.WriteWarning("unable to process xml file, message was " + e.Message + ".  this could be fine if the xml being processed was from an OLD install");
                }
            }, null);
        }

        public string GetOneDriveHandlerEnabled()
        {
            // Reads only the x86 file; the x64 copy is not consulted.
            return GetOneDriveHandlerEnabled(_appPaths.VirtFsServiceExeConfigx86);
        }

        [Log(Args = true)]
        public virtual string GetOneDriveHandlerEnabled(string file)
        {
            // Returns null in three cases: the file is missing, the setting is missing (via
            // GetSettingValue), or any exception occurs while loading or navigating the XML.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("could not find file " + file);
                return null;
            }
            try
            {
                var xElements = XDocument.Load(file).Descendants("applicationSettings").First().Descendants("VirtFsService.Properties.Settings").First().Descendants("setting").ToList();
                // Returns the raw text of the value element, for example "True" after
                // UpdateOneDriveHandlerEnabled(file, true).
                return GetSettingValue(xElements, "OneDriveHandlerEnabled");
            }catch (Exception e)
            {
                _logManager.WriteWarning("unable to process xml file, message was " + e.Message + ".  this could be fine if the xml being processed was from an OLD install");
                return null;
            }
        }

        /// <summary>
        /// file has the form <?xml version="1.0" encoding="utf-8"?>
        /// <configuration> 
        ///    <configSections>
        ///        <sectionGroup name="applicationSettings" type="System.Configuration.ApplicationSettingsGroup, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" >
        ///            <section name="VirtFsService.Properties.Settings" type="System.Configuration.ClientSettingsSection, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" requirePermission="false" /> 
        ///        </sectionGroup>
        ///        </configSections>
        ///        <applicationSettings>
        ///            <VirtFsService.Properties.Settings>
        ///                <setting name="MonitoredProcesses" serializeAs="Xml">
        ///                    <value>
        ///                        <ArrayOfString xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
        ///                            <string>AcroRd32</string>
        ///                            <string>taskmgr</string>
        ///                        </ArrayOfString>
        ///                    </value>
        ///                </setting>
        ///            </VirtFsService.Properties.Settings>
        ///            </applicationSettings>
        ///</configuration>
        /// </summary>
        public virtual void AddMonitoredProcesses(string monitoredProcess)
        {
            // Adds to x86, then x64. The path overload does not catch, so a malformed x86 file
            // stops the x64 update.
            AddMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx86, monitoredProcess);
            AddMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx64, monitoredProcess);
        }

        [Log(Args = true)]
        public virtual void AddMonitoredProcesses(string file, string monitoredProcess)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("could not find file " + file);
                return;
            }
            var xDoc = XDocument.Load(file);
            var xElements =
                xDoc.Descendants("applicationSettings").First().Descendants("VirtFsService.Properties.Settings").First().Descendants("setting").ToList(); 
            // GetSettingValues returns null when the setting is missing, so an empty list is used
            // in that case.
            var monitoredProcesses = (GetSettingValues(xElements, "MonitoredProcesses") ?? new string[0]).ToList();
            // List<string>.Contains uses ordinal, case-sensitive comparison. With "taskmgr"
            // listed, adding "Taskmgr" appends a second entry, while adding "taskmgr" returns here
            // without saving.
            if (monitoredProcesses.Contains(monitoredProcess))
            {
                _logManager.WriteDebug("file '" + file + "' already contains '" + monitoredProcess + ", done'");
                return;
            }
            monitoredProcesses.Add(monitoredProcess);
            // The whole list is rewritten, so ["AcroRd32", "taskmgr"] plus "notepad" yields three
            // string elements in that order.
            SetSettingValues(xElements, "MonitoredProcesses", monitoredProcesses.ToArray());
            xDoc.Save(file);
        }

        public virtual void RemoveMonitoredProcesses(string monitoredProcess)
        {
            // Each path call catches its own exceptions, so a failure on the x86 file still lets
            // the x64 file be processed.
            RemoveMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx86, monitoredProcess);
            RemoveMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx64, monitoredProcess);
        }

        [Log(Args = true)]
        public virtual void RemoveMonitoredProcesses(string file, string monitoredProcess)
        {
            try
            {
                if (!File.Exists(file))
                {
                    _logManager.WriteWarning("could not find file " + file);
                    return;
                }
                var xDoc = XDocument.Load(file);
                var xElements =
                    xDoc.Descendants("applicationSettings").First().Descendants("VirtFsService.Properties.Settings")
                        .First().Descendants("setting").ToList();
                // When the setting is missing, GetSettingValues returns null and ToList throws
                // ArgumentNullException. The catch below turns that into a warning, and nothing is
                // saved.
                var monitoredProcesses = GetSettingValues(xElements, "MonitoredProcesses").ToList();
                // Removes only the first exact, case-sensitive match. When nothing matches, the
                // same entries are rewritten and the file is still saved.
                monitoredProcesses.Remove(monitoredProcess);
                SetSettingValues(xElements, "MonitoredProcesses", monitoredProcesses.ToArray());
                xDoc.Save(file);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("RemoveMonitoredProcesses failed with '" +e.GetType().Name +"' '"+ e.Message + "', continuing");
            }
        }

        public virtual string[] ListMonitoredProcesses()
        {
            // Like GetOneDriveHandlerEnabled, this lists only the x86 file.
            return ListMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx86);
        }

        [Log(Args = true)]
        public virtual string[] ListMonitoredProcesses(string file)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("could not find file " + file);
                return null;
            }
            try
            {
                var xElements =
                    XDocument.Load(file).Descendants("applicationSettings").First()
                        .Descendants("VirtFsService.Properties.Settings").First().Descendants("setting").ToList();
                // Returns null for a missing file, a missing setting or an XML error, but an empty
                // array when ArrayOfString has no children, so null and empty mean different
                // things.
                return GetSettingValues(xElements, "MonitoredProcesses");
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("unable to process xml file, message was " + e.Message + ".  this could be fine if the xml being processed was from an OLD install");
                return null;
            }
        }

        /// <summary>
        /// Finds the first setting element whose name attribute equals settingName exactly and
        /// replaces the text of its first value descendant. First() throws if that setting has no
        /// value element.
        /// </summary>
        private void SetSettingValue(IEnumerable<XElement> settingsElements, string settingName, string value)
        {
            var setting =
                settingsElements.FirstOrDefault(
                    x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);
            if (setting == null)
            {
                _logManager.WriteWarning("could not find setting name " + settingName);
                return;
            }
            setting = setting.Descendants("value").First();
            // Assigning XElement.Value replaces all child nodes with a single text node, and null
            // is stored as empty text.
            setting.Value = value ?? "";
        }

        /// <summary>
        /// Replaces the children of the named setting's value/ArrayOfString with one string element
        /// per array entry, in array order.
        /// </summary>
        private void SetSettingValues(IEnumerable<XElement> settingsElements, string settingName,string[] value)
        {
            var setting = settingsElements.FirstOrDefault(
                    x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);
            if (setting == null)
            {
                _logManager.WriteWarning("could not find setting name " + settingName);
                return;
            }
            // First() throws InvalidOperationException when the setting lacks value/ArrayOfString.
            // RemoveMonitoredProcesses catches this, while AddMonitoredProcesses lets it
            // propagate.
            setting = setting.Descendants("value").First().Descendants("ArrayOfString").First();
            // Clears every old entry before adding the new ones, so the given array is the
            // complete new list. An empty array leaves an empty ArrayOfString.
            setting.Descendants().Remove();
            foreach (var s in value)
            {
                setting.Add(new XElement("string", s));
            }
        }


        /// <summary>
        /// Returns the combined text of the first value descendant, or null with a warning when no
        /// setting has that name.
        /// </summary>
        private string GetSettingValue(IEnumerable<XElement> settingsElements, string settingName)
        {
            var setting =
                settingsElements.FirstOrDefault(
                    x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);
            if (setting == null)
            {
                _logManager.WriteWarning("could not find setting name " + settingName);
                return null;
            }
            setting = setting.Descendants("value").First();
            return setting.Value;
        }

        /// <summary>
        /// Returns the text of each element below ArrayOfString, for example ["AcroRd32",
        /// "taskmgr"] for the sample file. Returns null when the setting is missing and an empty
        /// array when ArrayOfString has no children.
        /// </summary>
        private string[] GetSettingValues(IEnumerable<XElement> settingsElements, string settingName)
        {
            var setting =
                settingsElements.FirstOrDefault(
                    x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);
            if (setting == null)
            {
                _logManager.WriteWarning("could not find setting name " + settingName);
                return null;
            }
            // Descendants() is not limited to direct children, so any nested element would also
            // add its text as an entry.
            return
                setting.Descendants("value").First().Descendants("ArrayOfString").First().Descendants()
                    .Select((x) => x.Value)
                    .ToArray();
        }
    }
}
