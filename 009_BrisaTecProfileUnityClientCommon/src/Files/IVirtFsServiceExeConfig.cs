/*
 * Declares the operations for reading and editing VirtFsService.exe.config: the AppstreamMode and
 * OneDriveHandlerEnabled flags, and the MonitoredProcesses string list whose XML layout is shown
 * in the comment below. Each operation has one overload that takes a file path and one that does
 * not.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files
{
      //<?xml version="1.0" encoding="utf-8"?>
      //<configuration> 
      //   <configSections>
      //       <sectionGroup
      //           name="applicationSettings"
      //           type="System.Configuration.ApplicationSettingsGroup, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" >
      //           <section
      //               name="VirtFsService.Properties.Settings"
      //               type="System.Configuration.ClientSettingsSection, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
      //               requirePermission="false" /> 
      //       </sectionGroup>
      //   </configSections>
      //   <applicationSettings>
      //       <VirtFsService.Properties.Settings>
      //           <setting name="MonitoredProcesses" serializeAs="Xml">
      //               <value>
      //                   <ArrayOfString
      //                       xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"
      //                       xmlns:xsd="http://www.w3.org/2001/XMLSchema">
      //                       <string>AcroRd32</string>
      //                       <string>taskmgr</string>
      //                   </ArrayOfString>
      //               </value>
      //           </setting>
      //       </VirtFsService.Properties.Settings>
      //       </applicationSettings>

      //</configuration>

    public interface IVirtFsServiceExeConfig
    {
        /// <summary>
        /// In VirtFsServiceExeConfig, the overload without a path writes to both the x86 and the
        /// x64 config files.
        /// </summary>
        void UpdateAppstreamMode(bool appstreamMode);
        void UpdateAppstreamMode(string file, bool appstreamMode);
        void UpdateOneDriveHandlerEnabled(bool oneDriveHandlerEnabled);
        void UpdateOneDriveHandlerEnabled(string file, bool oneDriveHandlerEnabled);
        /// <summary>
        /// Returns the setting as stored text, such as "True", rather than as a bool.
        /// VirtFsServiceExeConfig returns null when the file or the setting cannot be read.
        /// </summary>
        string GetOneDriveHandlerEnabled();
        string GetOneDriveHandlerEnabled(string file);
        /// <summary>
        /// Adds one process name to the list. VirtFsServiceExeConfig skips names that are already
        /// present, comparing them case-sensitively.
        /// </summary>
        void AddMonitoredProcesses(string monitoredProcess);
        void AddMonitoredProcesses(string file, string monitoredProcess);
        void RemoveMonitoredProcesses(string monitoredProcess);
        void RemoveMonitoredProcesses(string file, string monitoredProcess);
        /// <summary>
        /// In VirtFsServiceExeConfig, the read overloads without a path look only at the x86 file.
        /// </summary>
        string[] ListMonitoredProcesses();

        string[] ListMonitoredProcesses(string file);
    }
}
