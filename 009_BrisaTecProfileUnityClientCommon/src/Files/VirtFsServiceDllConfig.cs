/*
 * Reads and edits the VirtFsService settings file under applicationSettings: the appstream flag,
 * the OneDrive handler flag and the MonitoredProcesses string list. Each public operation has a
 * parameterless form that targets the path from _appPaths. It also has a virtual form that takes
 * an explicit file, checks the file exists, loads it, changes the matching setting elements and
 * saves it back. The private helpers only touch settings already present and log a warning for a
 * missing name. Error handling differs per method: some catch and log, one runs inside
 * Retry.Action, and two let XML errors propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;


namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    public class VirtFsServiceDllConfig : IVirtFsServiceDllConfig
    {
        /// <summary>
        /// Supplies the default file path used by every parameterless overload.
        /// </summary>
        private readonly IAppPaths _appPaths;
        private readonly ILogManager _logManager;


        public VirtFsServiceDllConfig(IAppPaths appPaths, ILogManager logManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
        }


        public void UpdateAppstreamMode(bool appstreamMode)
        {
            UpdateAppstreamMode(_appPaths.VirtFsServiceExeConfigx64, appstreamMode);
        }

        
        /// <summary>
        /// Writes the flag as its bool text, True or False, into AppstreamMode. A missing file is
        /// logged and ignored, but a missing settings section makes First throw to the caller.
        /// </summary>
        [Log(Args = true)]
        public virtual void UpdateAppstreamMode(string file, bool appstreamMode)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"could not find file {file}");
                return;
            }

            var xmlFile = XDocument.Load(file);

            var settingsNodes = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

            SetSettingValue(settingsNodes, $@"{"AppstreamMode"}", $@"{appstreamMode}");

            xmlFile.Save(file);
        }

        public void UpdateOneDriveHandlerEnabled(bool oneDriveHandlerEnabled)
        {
            UpdateOneDriveHandlerEnabled(_appPaths.VirtFsServiceExeConfigx64, oneDriveHandlerEnabled);
        }


        /// <summary>
        /// The load-modify-save runs inside Retry.Action. A missing file and an
        /// InvalidOperationException, which First throws when the section is absent, are both
        /// handled inside the action, so either case ends the action with a normal return.
        /// </summary>
        [Log(Args = true)]
        public virtual void UpdateOneDriveHandlerEnabled(string file, bool oneDriveHandlerEnabled)
        {           
                Retry.Action(_logManager, 12, 5*1000, true, () =>
                {
                    if (!File.Exists(file))
                    {
                        _logManager.WriteWarning($"could not find file {file}");
                        return;
                    }

                    try
                    {
                        var xmlFile = XDocument.Load(file);

                        var settingsNodes = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

                        SetSettingValue(settingsNodes, $@"{"OneDriveHandlerEnabled"}", $@"{oneDriveHandlerEnabled}");

                        xmlFile.Save(file);
                    }
                    catch (InvalidOperationException ex)
                    {
                        _logManager.WriteWarning($"unable to process xml file, message was {ex.Message}.  this could be fine if the xml being processed was from an OLD install");
                    }
                });            
        }

        public string GetOneDriveHandlerEnabled()
        {
            return GetOneDriveHandlerEnabled(_appPaths.VirtFsServiceExeConfigx64);
        }


        /// <summary>
        /// Returns the raw value text, such as True or False as written by
        /// UpdateOneDriveHandlerEnabled. Null means the file, section or setting could not be read,
        /// so callers must check for null before parsing.
        /// </summary>
        [Log(Args = true)]
        public virtual string GetOneDriveHandlerEnabled(string file)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"could not find file {file}");
                return null;
            }

            try
            {
                var xmlFile = XDocument.Load(file);

                var settingsNodes = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

                var value = GetSettingValue(settingsNodes, $@"{"OneDriveHandlerEnabled"}");

                return value;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"unable to process xml file, message was {ex.Message}.  this could be fine if the xml being processed was from an OLD install");
                return null;
            }
        }


        public virtual void AddMonitoredProcesses(string monitoredProcess)
        {
            AddMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx64, monitoredProcess);
        }


        /// <summary>
        /// Appends the process name unless an identical string is already listed. The comparison is
        /// case-sensitive, so with app.exe present, App.exe is still added. If MonitoredProcesses
        /// is absent, the list starts empty, but SetSettingValues finds no setting and logs a
        /// warning, so the file is saved unchanged.
        /// </summary>
        [Log(Args = true)]
        public virtual void AddMonitoredProcesses(string file, string monitoredProcess)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"could not find file {file}");
                return;
            }

            var xmlFile = XDocument.Load(file);

            var settingsElements = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

            // GetSettingValues returns null when the setting is absent, so an empty list is used
            // in that case.
            var monitoredProcesses = (GetSettingValues(settingsElements, $@"{"MonitoredProcesses"}") ?? new string[0]).ToList();

            if (monitoredProcesses.Contains(monitoredProcess))
            {
                _logManager.WriteDebug($"file '{file}' already contains '{monitoredProcess}, done'");
                return;
            }

            monitoredProcesses.Add(monitoredProcess);

            SetSettingValues(settingsElements, $@"{"MonitoredProcesses"}", monitoredProcesses.ToArray());

            // Save changes
            xmlFile.Save(file);
        }

        public virtual void RemoveMonitoredProcesses(string monitoredProcess)
        {
            RemoveMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx64, monitoredProcess);
        }


        /// <summary>
        /// Removes the first entry equal to monitoredProcess; if none matches, the list is
        /// rewritten as it was. Any failure ends in the catch, which logs a warning instead of
        /// throwing. That includes an absent MonitoredProcesses setting, where GetSettingValues
        /// yields null and ToList throws.
        /// </summary>
        [Log(Args = true)]
        public virtual void RemoveMonitoredProcesses(string file, string monitoredProcess)
        {
            try
            {
                if (!File.Exists(file))
                {
                    _logManager.WriteWarning($"could not find file {file}");
                    return;
                }

                var xmlFile = XDocument.Load(file);

                var settingsElements = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

                var monitoredProcesses = GetSettingValues(settingsElements, $@"{"MonitoredProcesses"}").ToList();

                monitoredProcesses.Remove(monitoredProcess);

                SetSettingValues(settingsElements, $@"{"MonitoredProcesses"}", monitoredProcesses.ToArray());

                // Save changes
                xmlFile.Save(file);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"RemoveMonitoredProcesses failed with '{ex.GetType().Name}' '{ex.Message}', continuing");
            }
        }


        public virtual string[] ListMonitoredProcesses()
        {
            return ListMonitoredProcesses(_appPaths.VirtFsServiceExeConfigx64);
        }


        /// <summary>
        /// Returns null for a missing file, a missing setting or an unreadable file, but an empty
        /// array when the list has no entries, so null and empty mean different things to callers.
        /// </summary>
        [Log(Args = true)]
        public virtual string[] ListMonitoredProcesses(string file)
        {
            if (!File.Exists(file))
            {
                _logManager.WriteWarning($"could not find file {file}");
                return null;
            }

            try
            {
                var xmlFile = XDocument.Load(file);

                var settingsElements = xmlFile.Descendants("applicationSettings").First().Descendants($@"{"VirtFsService.Properties.Settings"}").First().Descendants("setting").ToList();

                var monitoredProcesses = GetSettingValues(settingsElements, $@"{"MonitoredProcesses"}");

                return monitoredProcesses;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"unable to process xml file, message was {ex.Message}.  this could be fine if the xml being processed was from an OLD install");

                return null;
            }
        }

        /// <summary>
        /// Writes into the first setting whose name matches; null is stored as an empty string. A
        /// setting without a value child makes First throw.
        /// </summary>
        private void SetSettingValue(System.Collections.Generic.IEnumerable<XElement> settingsElements, string settingName, string value)
        {
            var settingNode = settingsElements.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);


            if (settingNode == null)
            {
                _logManager.WriteWarning($"could not find setting name {settingName}");
                return;
            }

            settingNode = settingNode.Descendants("value").First();

            settingNode.Value = value ?? "";
        }

        /// <summary>
        /// Replaces the whole list: every element under value/ArrayOfString is removed, then one
        /// string element is added per item, in order. Example: the list a, b with c added is saved
        /// as three string elements a, b, c. An empty array leaves ArrayOfString with no children.
        /// </summary>
        private void SetSettingValues(System.Collections.Generic.IEnumerable<XElement> settingsElements, string settingName, string[] value)
        {
            var settingNode = settingsElements.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);

            if (settingNode == null)
            {
                _logManager.WriteWarning($"could not find setting name {settingName}");
                return;
            }

            settingNode = settingNode.Descendants("value").First().Descendants("ArrayOfString").First();

            settingNode.Descendants().Remove();

            foreach (var itemValue in value)
            {
                settingNode.Add(new XElement("string", itemValue));
            }
        }

        private string GetSettingValue(System.Collections.Generic.IEnumerable<XElement> settingsElements, string settingName)
        {
            var settingNode = settingsElements.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);

            if (settingNode == null)
            {
                _logManager.WriteWarning($"could not find setting name {settingName}");
                return null;
            }

            settingNode = settingNode.Descendants("value").First();

            return settingNode.Value;
        }

        /// <summary>
        /// Returns the text of every element below ArrayOfString in document order, or null when
        /// the setting is absent. A value without an ArrayOfString child makes First throw.
        /// </summary>
        private string[] GetSettingValues(System.Collections.Generic.IEnumerable<XElement> settingsElements, string settingName)
        {
            var settingNode = settingsElements.FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name")?.Value == settingName);

            if (settingNode == null)
            {
                _logManager.WriteWarning($"could not find setting name {settingName}");
                return null;
            }

            var retValue = settingNode.Descendants("value").First()?.Descendants("ArrayOfString").First()?.Descendants().Select(x => x.Value).ToArray();

            return retValue;
        }
    }
}
