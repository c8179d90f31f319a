/*
 * Gathers a machine snapshot for the desktop-health diagnostics and returns it as one TaskGroup of
 * eight sections: processor, environment variables, services, installed software, OS, hotfixes,
 * page file and memory. ExecuteCheck drives the whole run, filling most sections through private
 * gatherers. Those gatherers turn WMI queries, registry reads, a cmd.exe run or the injected info
 * services into lists of name/value TaskItems. Each section is guarded on its own, so an exception
 * only makes that section report a failed item carrying the message. The TaskGroup field is state
 * reused on every call, and the static registry helpers can be used without an instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info.OS;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
    public class PrintMachineDetailsTask : ITask
    {
        /// <summary>
        /// P/Invoke into setupapi.dll that opens a device information set filtered by class GUID,
        /// enumerator and flags. The returned handle has to be released with
        /// SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevs", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid,
            [MarshalAs(UnmanagedType.LPStr)]string enumerator,
            IntPtr hwndParent,
            int Flags);
        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
        static extern int SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        /// <summary>
        /// Fills the caller's SP_DEVINFO_DATA for the device at MemberIndex. It returns false once
        /// the index runs past the end of the set or the call otherwise fails.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet,
            int MemberIndex,
            ref SP_DEVINFO_DATA DeviceInterfaceData);
        /// <summary>
        /// Flag bits for the Flags argument of SetupDiGetClassDevs; each value is a distinct power
        /// of two, so they can be OR-ed together.
        /// </summary>
        private enum DIGCF
        {
            DEFAULT = 1,
            PRESENT = 2,
            ALLCLASSES = 4,
            PROFILE = 8,
            DEVICEINTERFACE = 16,
        }
        /// <summary>
        /// Managed mirror of the native device-info record. Sequential layout keeps the field order
        /// matching the native struct, and cbSize must hold the marshalled size before each call so
        /// the API accepts the record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }
        private readonly ICommandLineManager _cmdManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IDiagnosticManager _manager;
        private readonly IRegistryManager _regManager;
        /// <summary>
        /// Reused across calls: ExecuteCheck clears and refills this same instance and returns it,
        /// so a caller still holding an earlier result sees it replaced by the next run.
        /// </summary>
        private readonly TaskGroup group;

        /// <summary>
        /// Collaborators arrive by injection. Name is taken from the runtime type name and copied
        /// onto the group, so the report is labelled with the task's class.
        /// </summary>
        public PrintMachineDetailsTask(IRegistryManager regManager, IDiagnosticManager manager, IComputerInfo computerInfo, ICommandLineManager cmdManager)
        {
            TaskCategory = Category.DesktopHealth;
            group = new TaskGroup();
            Name = GetType().Name;
            group.Name = Name;
            _regManager = regManager;
            _manager = manager;
            _computerInfo = computerInfo;
            _cmdManager = cmdManager;
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        /// <returns>TaskGroup</returns>
        public TaskGroup ExecuteCheck()
        {
            // Clearing first is needed because group is a field; without it each run would append
            // another full set of sections after the previous ones.
            group.Tasks.Clear();


            // Sections are built in a fixed order, each inside its own try/catch. A failing
            // source, such as a WMI error, leaves the other sections intact and only adds a failed
            // item with the exception message to its own section.
            TaskResult t = new TaskResult();
            t.Name = "Processor Information";
            t.Description = "Processor Information";
            try
            {
                t.Results = GetProcessorInformation();

            }
            catch (Exception ex)
            {
                TaskItem itm = new TaskItem();
                itm.Name = "Processor Information";
                itm.Passed = false;
                itm.Value = ex.Message;
                t.Results.Add(itm);
            }
            group.Tasks.Add(t);

            TaskResult envTask = new TaskResult();
            envTask.Name = "User Environment Variables";
            envTask.Description = "PUser Environment Variables";
            try
            {
                envTask.Results = GetEnvVariableBlock();
            }
            catch (Exception ex)
            {
                TaskItem item = new TaskItem();
                item.Name = "User Environment Variables";
                item.Passed = false;
                item.Value = ex.Message;
                envTask.Results.Add(item);
            }



            group.Tasks.Add(envTask);

            TaskResult rs = new TaskResult();
            rs.Name = DiagToolResources.RunningServicesDes;
            rs.Description = DiagToolResources.RunningServicesDes;
            try
            {

                // GetServices returns the local machine's services (device drivers excluded),
                // whatever their state. Items are added one at a time, so an exception partway
                // through keeps the services already listed and appends the failed item after
                // them.
                foreach (ServiceController service in ServiceController.GetServices())
                {
                    TaskItem t2 = new TaskItem();
                    t2.Name = DiagToolResources.ServiceName;
                    // Four labelled lines per service, separated by the platform newline; a
                    // running automatic service, for example, shows 'Startup Setting: Automatic'
                    // and 'Status: Running'.
                    t2.Value =
                                   string.Format("ServiceName: {0}" + Environment.NewLine + "DisplayName: {1}" +
                                                 Environment.NewLine + "Startup Setting: {2}" + Environment.NewLine +
                                                 "Status: {3}", service.ServiceName, service.DisplayName, service.StartType, service.Status);
                    t2.Passed = true;
                    rs.Results.Add(t2);
                }
            }
            catch (Exception ex)
            {
                TaskItem t2 = new TaskItem();
                t2.Name = DiagToolResources.ServiceName;
                t2.Passed = false;
                t2.Value = ex.Message;
                rs.Results.Add(t2);
            }
            group.Tasks.Add(rs);

            TaskResult tr2 = new TaskResult();
            tr2.Name = DiagToolResources.InstalledSoftwareDes;
            tr2.Description = DiagToolResources.InstalledSoftwareDes;
            try
            {
                // The whole software list is built before any item is added, so a failure here
                // leaves this section with only the single failed item.
                var apps = ListInstalledSoftware();
                foreach (string job in apps)
                {
                    TaskItem ts2 = new TaskItem();
                    ts2.Name = DiagToolResources.SoftwareName;
                    ts2.Value = job;
                    tr2.Results.Add(ts2);
                }
            }
            catch (Exception ex)
            {
                TaskItem ts4 = new TaskItem();
                ts4.Name = DiagToolResources.SoftwareName;
                ts4.Passed = false;
                ts4.Value = ex.Message;
                tr2.Results.Add(ts4);
            }
            group.Tasks.Add(tr2);




            TaskResult tr4 = new TaskResult();
            tr4.Name = DiagToolResources.OperatingSystem;
            tr4.Description = DiagToolResources.OperatingSystemDes;
            // tsk is filled and added only if GetOSVersionInformation throws; on success the
            // section holds just the items that method returned.
            TaskItem tsk = new TaskItem();
            tsk.Name = DiagToolResources.OSName;
            try
            {
                tr4.Results = GetOSVersionInformation();
            }
            catch (Exception ex)
            {
                tsk.Passed = true;
                tsk.Value = ex.Message;
                tr4.Results.Add(tsk);
            }
            group.Tasks.Add(tr4);

            var tr5 = new TaskResult();
            tr5.Name = DiagToolResources.InstalledHotfixes;
            tr5.Description = DiagToolResources.InstalledHotfixesDes;
            try
            {

                tr5.Results = GetInstalledHotfixes();


            }
            catch (Exception ex)
            {
                TaskItem ts4 = new TaskItem();
                ts4.Name = DiagToolResources.HotfixName;
                ts4.Passed = false;
                ts4.Value = ex.Message;
                tr5.Results.Add(ts4);
            }
            group.Tasks.Add(tr5);

            TaskResult tr8 = new TaskResult();
            tr8.Name = DiagToolResources.Win32_PageFileSetting;
            tr8.Description = DiagToolResources.Win32_PageFileSetting;

            try
            {

                tr8.Results = GetPageFileSettings();


            }
            catch (Exception ex)
            {
                TaskItem ts4 = new TaskItem();
                ts4.Name = DiagToolResources.PageFileSettingName;
                ts4.Passed = false;
                ts4.Value = ex.Message;
                tr8.Results.Add(ts4);
            }
            group.Tasks.Add(tr8);
            TaskResult tr11 = new TaskResult();
            tr11.Name = DiagToolResources.MemoryInformation;
            tr11.Description = DiagToolResources.MemoryInformationDes;
            // ts11 is used only by the catch below; on success the section holds the nine memory
            // items.
            TaskItem ts11 = new TaskItem();
            ts11.Name = DiagToolResources.MemoryName;
            try
            {
                tr11.Results = GetMemoryInformation();
            }
            catch (Exception ex)
            {
                ts11.Passed = false;
                ts11.Value = ex.Message;
                tr11.Results.Add(ts11);

            }
            group.Tasks.Add(tr11);

            // Tallying runs after all eight sections are in the group, so it sees every item.
            Utilities.TallyResults(group);
            return group;

        }


        /// <summary>
        /// Reads usage for the page file at C:\pagefile.sys only, through WMI on the local machine.
        /// A page file elsewhere yields no rows and an empty list; each match adds Caption,
        /// AllocatedBaseSize, CurrentUsage and PeakUsage in that order.
        /// </summary>
        private List<TaskItem> GetPageFileSettings()
        {
            List<TaskItem> pResults = new List<TaskItem>();
            var scope = new ManagementScope(@"\\.\ROOT\cimv2");
            // In the verbatim string the doubled quotes become literal quotes, and the doubled
            // backslash is WQL's escape for a single backslash. The filter therefore compares Name
            // with C:\pagefile.sys.
            var query2 = new ObjectQuery(@"SELECT * FROM Win32_PageFileUsage Where Name=""C:\\pagefile.sys""");
            var searcher2 = new ManagementObjectSearcher(scope, query2);
            foreach (ManagementObject obj in searcher2.Get())
            {
                TaskItem i5 = new TaskItem();
                i5.Name = "Caption";
                // The indexer value is converted with ToString directly. If a property comes back
                // null, the call throws, ending this method, and the section is left with
                // ExecuteCheck's failed item.
                i5.Value = obj["Caption"].ToString();
                pResults.Add(i5);
                TaskItem i6 = new TaskItem();
                i6.Name = "AllocatedBaseSize";
                i6.Value = obj["AllocatedBaseSize"].ToString();
                pResults.Add(i6);

                TaskItem i7 = new TaskItem();
                i7.Name = "CurrentUsage";
                i7.Value = obj["CurrentUsage"].ToString();
                pResults.Add(i7);

                TaskItem i8 = new TaskItem();
                i8.Name = "PeakUsage";
                i8.Value = obj["PeakUsage"].ToString();
                pResults.Add(i8);
            }

            return pResults;
        }


        /// <summary>
        /// Lists installed updates from Win32_QuickFixEngineering, one item per update. Properties
        /// are read through TryGetProperty and null-coalesced, so a missing or null property
        /// becomes an empty string rather than an exception.
        /// </summary>
        private List<TaskItem> GetInstalledHotfixes()
        {
            List<TaskItem> pResults = new List<TaskItem>();

            var win32Hotfix = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_QuickFixEngineering"));

            foreach (ManagementObject hotfixObj in win32Hotfix.Get())
            {

                string hotfixId = TryGetProperty(hotfixObj, "HotFixID")?.ToString() ?? "";
                string description = TryGetProperty(hotfixObj, "Description")?.ToString() ?? "";
                string installedOn = TryGetProperty(hotfixObj, "InstalledOn")?.ToString() ?? "";
                string installedBy = TryGetProperty(hotfixObj, "InstalledBy")?.ToString() ?? "";
                string caption = TryGetProperty(hotfixObj, "Caption")?.ToString() ?? "";

                // Caption is preferred. When it is empty, the other four fields are joined with
                // two spaces and trimmed; for example, id KB1 and description Update with no date
                // or user give 'KB1  Update'.
                string display = string.IsNullOrEmpty(caption)
                    ? $"{hotfixId}  {description}  {installedOn}  {installedBy}".Trim()
                    : caption;

                // If every field was empty, the joined text trims to nothing and the item falls
                // back to hotfixId.
                if (string.IsNullOrWhiteSpace(display))
                {
                    display = hotfixId;
                }

                TaskItem i9 = new TaskItem();
                i9.Name = DiagToolResources.HotfixName;
                i9.Value = display;
                pResults.Add(i9);
            }

            return pResults;
        }

        // <summary>
        // Get the total number of CPU cores on the current machine
        // </summary>
        // <returns>The number of total CPU cores on the current machine.</returns>
        private string GetNumOfCPUs()
        {
            // Counts processor-class devices that setupapi reports as present under the ACPI
            // enumerator. It probes indexes 0, 1, 2 and so on until SetupDiEnumDeviceInfo returns
            // false.
            int nNumOfCPUs = 0;
            IntPtr hDevInfo = IntPtr.Zero;
            try
            {
                Guid gCPU = new Guid("{50127dc3-0f36-415e-a6cc-4cb3be910b65}"); // Processor GUID
                                                                                // Get a list of all processors in the system
                hDevInfo = SetupDiGetClassDevs(ref gCPU,
                                               "ACPI",
                                               IntPtr.Zero,
                                               (int)DIGCF.PRESENT);
                int nCounter = 0;
                while (true)
                {
                    // A fresh struct is used on each pass, with cbSize set to its marshalled size,
                    // because the API checks that size before filling the record.
                    SP_DEVINFO_DATA oDevInfo = new SP_DEVINFO_DATA();
                    oDevInfo.cbSize = Marshal.SizeOf(oDevInfo);
                    // Get the next CPU in the list (starting with the current value of nCounter)
                    if (SetupDiEnumDeviceInfo(hDevInfo, nCounter, ref oDevInfo) == false)
                    {
                        nNumOfCPUs = nCounter - 1; // Note: It appears that the value returned upon failure (nameley nCounter-1) is always equal to the legitimate number of listed devices, so use this value as the answer
                        break;
                    }
                    nCounter++;
                }
            }
            finally
            {
                // The handle is released in finally, so it is freed even if enumeration throws. It
                // stays zero only when the open call never returned a handle.
                if (hDevInfo != IntPtr.Zero)
                    SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return nNumOfCPUs.ToString();

        }

        /// <summary>
        /// Captures the environment as cmd.exe's 'set' command prints it, via the injected
        /// command-line manager. Each line becomes a 'UserEnvVar' item holding the raw NAME=value
        /// text; the errors output is not inspected.
        /// </summary>
        private List<TaskItem> GetEnvVariableBlock()
        {
            List<TaskItem> lstRtn = new List<TaskItem>();
            string results;
            string errors;
            _cmdManager.Run("cmd.exe", "/c set", out results, out errors);
            StringReader reader = new StringReader(results);
            try
            {
                string item;
                // x counts every line read, blank ones included, and the line read at x = 0 is
                // never added. For output 'A=1' then 'B=2', only 'B=2' becomes an item; blank
                // lines never produce items.
                int x = 0;
                while ((item = reader.ReadLine()) != null)
                {
                    if (!String.IsNullOrEmpty(item))
                    {
                        if (x > 0)
                        {
                            TaskItem t = new TaskItem();
                            t.Name = "UserEnvVar";
                            t.Value = item;
                            lstRtn.Add(t);
                        }
                    }
                    x++;
                }
            }
            finally
            {
                // Disposal sits in finally so the reader is released even if building an item
                // throws.
                if (reader != null)
                    ((IDisposable)reader).Dispose();
            }
            return lstRtn;
        }

        /// <summary>
        /// Reads one WMI property and returns null both when the value is null and when reading it
        /// throws, for example for a property the class does not define. Callers therefore treat an
        /// absent property and an empty one alike.
        /// </summary>
        public static object TryGetProperty(ManagementObject wmiObj, string propertyName)
        {
            try
            {
                return wmiObj.GetPropertyValue(propertyName);
            }
            catch
            {

                return null;
            }
        }

        /// <summary>
        /// Reports properties of the first Win32_Processor instance only. A property is included
        /// only when TryGetProperty finds a non-null value, so the item count varies by machine,
        /// and a machine with no instances yields an empty list.
        /// </summary>
        private List<TaskItem> GetProcessorInformation()
        {
            List<TaskItem> lstRtn = new List<TaskItem>();
            var win32Proc = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Processor"));
            foreach (ManagementObject obj in win32Proc.Get())
            {
                // Presence is tested through TryGetProperty and the value is then read again
                // through the indexer. A property missing from the class is skipped rather than
                // thrown on.
                if (TryGetProperty(obj, "AddressWidth") != null)
                {
                    TaskItem addressWidth = new TaskItem();
                    addressWidth.Name = "AddressWidth";
                    addressWidth.Value = obj["AddressWidth"].ToString();
                    lstRtn.Add(addressWidth);
                }
                if (TryGetProperty(obj, "Caption") != null)
                {
                    TaskItem caption = new TaskItem();
                    caption.Name = "Caption";
                    caption.Value = obj["Caption"].ToString();
                    lstRtn.Add(caption);
                }
                if (TryGetProperty(obj, "CpuStatus") != null)
                {
                    TaskItem cpuStatus = new TaskItem();
                    cpuStatus.Name = "CpuStatus";
                    cpuStatus.Value = obj["CpuStatus"].ToString();
                    lstRtn.Add(cpuStatus);
                }
                if (TryGetProperty(obj, "CreationClassName") != null)
                {
                    TaskItem creationClassName = new TaskItem();
                    creationClassName.Name = "CreationClassName";
                    creationClassName.Value = obj["CreationClassName"].ToString();
                    lstRtn.Add(creationClassName);
                }
                // Clock speed is read from the WMI object as returned, like the other properties.
                if (TryGetProperty(obj, "CurrentClockSpeed") != null)
                {
                    TaskItem currentClockSpeed = new TaskItem();
                    currentClockSpeed.Name = "CurrentClockSpeed";
                    currentClockSpeed.Value = obj["CurrentClockSpeed"].ToString();
                    lstRtn.Add(currentClockSpeed);
                }
                if (TryGetProperty(obj, "CurrentVoltage") != null)
                {
                    TaskItem currentVoltage = new TaskItem();
                    currentVoltage.Name = "CurrentVoltage";
                    currentVoltage.Value = obj["CurrentVoltage"].ToString();
                    lstRtn.Add(currentVoltage);
                }
                if (TryGetProperty(obj, "DataWidth") != null)
                {
                    TaskItem dataWidth = new TaskItem();
                    dataWidth.Name = "DataWidth";
                    dataWidth.Value = obj["DataWidth"].ToString();
                    lstRtn.Add(dataWidth);
                }
                if (TryGetProperty(obj, "DeviceID") != null)
                {
                    TaskItem deviceId = new TaskItem();
                    deviceId.Name = "DeviceID";
                    deviceId.Value = obj["DeviceID"].ToString();
                    lstRtn.Add(deviceId);
                }
                if (TryGetProperty(obj, "LoadPercentage") != null)
                {
                    TaskItem loadPercentage = new TaskItem();
                    loadPercentage.Name = "LoadPercentage";
                    loadPercentage.Value = obj["LoadPercentage"].ToString();
                    lstRtn.Add(loadPercentage);
                }
                if (TryGetProperty(obj, "Name") != null)
                {
                    TaskItem name = new TaskItem();
                    name.Name = "Name";
                    name.Value = obj["Name"].ToString();
                    lstRtn.Add(name);
                }
                if (TryGetProperty(obj, "NumberOfCores") != null)
                {
                    TaskItem num = new TaskItem();
                    num.Name = "NumberOfCores";
                    num.Value = obj["NumberOfCores"].ToString();
                    lstRtn.Add(num);
                }
                if (TryGetProperty(obj, "NumberOfLogicalProcessors") != null)
                {
                    TaskItem loadfen = new TaskItem();
                    loadfen.Name = "NumberOfLogicalProcessors";
                    loadfen.Value = obj["NumberOfLogicalProcessors"].ToString();
                    lstRtn.Add(loadfen);
                }
                if (TryGetProperty(obj, "ProcessorID") != null)
                {
                    TaskItem procksf = new TaskItem();
                    procksf.Name = "ProcessorID";
                    procksf.Value = obj["ProcessorID"].ToString();
                    lstRtn.Add(procksf);
                }
                if (TryGetProperty(obj, "PowerManagementSupported") != null)
                {
                    TaskItem power = new TaskItem();
                    power.Name = "PowerManagementSupported";
                    power.Value = obj["PowerManagementSupported"].ToString();
                    lstRtn.Add(power);
                }
                if (TryGetProperty(obj, "Revision") != null)
                {
                    TaskItem rev = new TaskItem();
                    rev.Name = "Revision";
                    rev.Value = obj["Revision"].ToString();
                    lstRtn.Add(rev);
                }
                if (TryGetProperty(obj, "Role") != null)
                {
                    TaskItem role = new TaskItem();
                    role.Name = "Role";
                    role.Value = obj["Role"].ToString();
                    lstRtn.Add(role);
                }
                if (TryGetProperty(obj, "SocketDesignation") != null)
                {
                    TaskItem socketDes = new TaskItem();
                    socketDes.Name = "SocketDesignation";
                    socketDes.Value = obj["SocketDesignation"].ToString();
                    lstRtn.Add(socketDes);
                }
                if (TryGetProperty(obj, "Status") != null)
                {
                    TaskItem status = new TaskItem();
                    status.Name = "Status";
                    status.Value = obj["Status"].ToString();
                    lstRtn.Add(status);
                }


                if (TryGetProperty(obj, "SystemName") != null)
                {
                    TaskItem myname = new TaskItem();
                    myname.Name = "SystemName";
                    myname.Value = obj["SystemName"].ToString();
                    lstRtn.Add(myname);
                }
                // Leaving after the first pass means a multi-socket machine still produces one set
                // of items rather than one set per socket.
                break;//include only the first processor
            }
            return lstRtn;
        }

        /// <summary>
        /// Builds four fixed items. They are the Windows version string from the injected computer
        /// info, the processor and program bitness from the static OSVersionInfoClass, and whether
        /// the Remote Desktop Services role is installed.
        /// </summary>
        private List<TaskItem> GetOSVersionInformation()
        {
            List<TaskItem> lstRtn = new List<TaskItem>();


            TaskItem osVer = new TaskItem();
            osVer.Name = DiagToolResources.OSVersion;
            osVer.Value = _computerInfo.WinVer;
            lstRtn.Add(osVer);

            TaskItem osProcBits = new TaskItem();
            osProcBits.Name = DiagToolResources.OSProcessorBits;
            osProcBits.Value = OSVersionInfoClass.ProcessorBits.ToString();
            lstRtn.Add(osProcBits);

            TaskItem osProgBits = new TaskItem();
            osProgBits.Name = DiagToolResources.OSProgramBits;
            osProgBits.Value = OSVersionInfoClass.ProgramBits.ToString();
            lstRtn.Add(osProgBits);

            // is on OS Server
            TaskItem isserver = new TaskItem();
            isserver.Name = DiagToolResources.RDSHRoleInstalled;
            isserver.Value = _computerInfo.IsRemoteDesktopServicesRoleInstalled.ToString();
            lstRtn.Add(isserver);


            return lstRtn;

        }

        /// <summary>
        /// Collects the DisplayName value (its name taken from DiagToolResources) of each subkey
        /// under the given HKLM path. A missing key gives an empty list, and subkeys without the
        /// value are skipped.
        /// </summary>
        private List<string> GetInstalledSoftware(string regKey)
        {
            List<string> lstRtn = new List<string>();
          
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
                {
                    if (key != null)
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(keyName))
                            {
                                var prog = subkey.GetValue(DiagToolResources.DisplayName);
                                if (prog != null)
                                    lstRtn.Add(prog.ToString());
                            }
                        }
                }
           
            return lstRtn;
        }

        /// <summary>
        /// Enumerate all installed software programs
        /// <remarks>
        /// Get software from both 64 and 32 bit systems
        /// Get software installed only for the machine and also for individual users
        /// </remarks>
        /// </summary>
        /// <returns>List of DisplayName from the Registry</returns>
        public static List<string> ListInstalledSoftware()
        {
            // Reads four sources in turn: machine-wide and per-user uninstall keys, each under
            // both the native path and the Wow6432Node path where 32-bit installers register on
            // 64-bit Windows. Distinct then uses ordinal, case-sensitive equality, so 'App' found
            // under two keys appears once while 'app' and 'App' both stay. OrderBy sorts the
            // result with the current culture's comparer.
            var installedSoftware = new List<string>();
            //get from local machine in 64 bit view
            installedSoftware.AddRange(GetInstalledProgramsFromRegistry(Registry.LocalMachine,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", "64bit"));

            //get from local machine in 32 bit view
            installedSoftware.AddRange(GetInstalledProgramsFromRegistry(Registry.LocalMachine,
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", "32bit"));

            //get from current user in 64 bit view
            installedSoftware.AddRange(GetInstalledProgramsFromRegistry(Registry.CurrentUser,
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", "64bit"));

            //get from current user in 32 bit view
            installedSoftware.AddRange(GetInstalledProgramsFromRegistry(Registry.CurrentUser,
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", "32bit"));
          
                //return distinct programs and sort by name
                return installedSoftware.Distinct().OrderBy(x => x).ToList();
           
        }

        /// <summary>
        /// Gets the list of installed software from the rootKey and the Uninstall key specified
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="key">Expected values are "SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall" or "SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"</param>
        /// <param name="bits">Denotes whether it is 64 or 32 bit; not used</param>
        /// <returns>List of DisplayName values from the registry for the key and rootKey specified</returns>
        private static IEnumerable<string> GetInstalledProgramsFromRegistry(RegistryKey rootKey, string key, string bits)
        {
            // Opens the uninstall key under rootKey read-only. A missing key returns the empty
            // list at once, and subkeys that cannot be opened are skipped.
            var returnKeys = new List<string>();
            using (RegistryKey uninstallKey = rootKey.OpenSubKey(key))
            {
                if (uninstallKey == null)
                {
                    
                    //return empty list if key not found
                    return returnKeys;
                 
                }
                
                    foreach (string skName in uninstallKey.GetSubKeyNames())
                    {
                        using (RegistryKey subkey = uninstallKey.OpenSubKey(skName))
                        {
                            if (subkey == null) continue;
                            //grab the DisplayName if the program is visible
                            if (IsProgramVisible(subkey))
                            {
                                // Only subkeys that pass IsProgramVisible are added, and that
                                // check already guarantees the DisplayName is a non-empty string.
                                returnKeys.Add((string)subkey.GetValue("DisplayName"));
                            }
                        }
                    }
                
            }

            return returnKeys;
        }

        /// <summary>
        /// Logic is not exactly straightforward
        /// source http://nsis.sourceforge.net/Add_uninstall_information_to_Add/Remove_Programs
        /// </summary>
        /// <param name="subkey"></param>
        /// <returns>True if conditions met to be visible in the Add/Remove programs interface in control panel</returns>
        private static bool IsProgramVisible(RegistryKey subkey)
        {
            // A program counts as visible only when all four conditions hold. DisplayName must be
            // non-empty, ReleaseType and ParentDisplayName must be absent or empty, and
            // SystemComponent must be absent entirely, so any SystemComponent value, even 0, hides
            // it.
            var name = (string)subkey.GetValue("DisplayName");
            var releaseType = (string)subkey.GetValue("ReleaseType");
            var unInstallString = subkey.GetValue("SystemComponent");
            var parentKeyName = (string)subkey.GetValue("ParentDisplayName");

            return !string.IsNullOrEmpty(name) && string.IsNullOrEmpty(releaseType) && string.IsNullOrEmpty(parentKeyName) && unInstallString == null;
        }


        /// <summary>
        /// Method to determine whether a product is installed in Add/Remove programs
        /// </summary>
        /// <param name="p_name"></param>
        /// <returns></returns>
        public static bool IsApplictionInstalled(string p_name)
        {

            // Searches three uninstall roots in order: HKCU, then two HKLM paths named in
            // DiagToolResources. It returns true at the first subkey whose DisplayName equals
            // p_name ignoring case, and false if nothing matches or none of the roots exist.
            string value;
            RegistryKey installedSoftwareRootKeyCurrentUser = Registry.CurrentUser.OpenSubKey(DiagToolResources.installedSoftwareKey); // Get all keys under this
            if (installedSoftwareRootKeyCurrentUser != null)
            foreach (string keyName in installedSoftwareRootKeyCurrentUser.GetSubKeyNames())
            {
                value = installedSoftwareRootKeyCurrentUser.OpenSubKey(keyName)?.GetValue(DiagToolResources.DisplayName) as string;
                // Subkeys that fail to open or lack a string DisplayName yield null, which never
                // equals p_name. p_name itself must be non-null, or Equals throws as soon as a
                // comparison is reached.
                if (p_name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            RegistryKey installedSoftwareRootKeyLocal = Registry.LocalMachine.OpenSubKey(DiagToolResources.installedSoftwareKeyHKLM);
            if (installedSoftwareRootKeyLocal != null)
            foreach (string keyName in installedSoftwareRootKeyLocal.GetSubKeyNames())
            {
                value = installedSoftwareRootKeyLocal.OpenSubKey(keyName)?.GetValue(DiagToolResources.DisplayName) as string;
                if (p_name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            RegistryKey installedSoftwareRootKeyLocalMachine = Registry.LocalMachine.OpenSubKey(DiagToolResources.installedSoftwareKey64);
            if (installedSoftwareRootKeyLocalMachine != null)
            foreach (string keyName in installedSoftwareRootKeyLocalMachine.GetSubKeyNames())
            {
                value = installedSoftwareRootKeyLocalMachine.OpenSubKey(keyName)?.GetValue(DiagToolResources.DisplayName) as string;
                if (p_name.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        
            /// <summary>
            /// Converts each byte count in the diagnostic manager's memory snapshot to megabytes
            /// via Utilities.ByteToMb, rounds to a whole number with midpoints away from zero, and
            /// appends ' MB'. For example, 1023.5 becomes '1024 MB' and 1023.4 becomes '1023 MB';
            /// nine items are produced in a fixed order.
            /// </summary>
            private List<TaskItem> GetMemoryInformation()
        {
            List<TaskItem> lstRtn = new List<TaskItem>();
            var memObj = _manager.GetMemoryInformation();

            TaskItem itemAvailableMemory = new TaskItem();
            itemAvailableMemory.Name = DiagToolResources.MemoryAvailable;
            itemAvailableMemory.Value = Math.Round(Utilities.ByteToMb(memObj.AvailableBytes), 0,MidpointRounding.AwayFromZero) + " MB";
            lstRtn.Add(itemAvailableMemory);

            TaskItem itemMemory = new TaskItem();
            itemMemory.Name =   DiagToolResources.MemoryTotal;
            itemMemory.Value = Math.Round(Utilities.ByteToMb(memObj.Total), 0, MidpointRounding.AwayFromZero) + " MB";
            lstRtn.Add(itemMemory);

           TaskItem itemInuse = new TaskItem();
            itemInuse.Name =   DiagToolResources.MemoryInUse;
            itemInuse.Value = Math.Round(Utilities.ByteToMb(memObj.InUseBytes), 0, MidpointRounding.AwayFromZero) + " MB";
            lstRtn.Add(itemInuse);
   
                TaskItem itemFree = new TaskItem();
                itemFree.Name =   DiagToolResources.MemoryFree;
                itemFree.Value = Math.Round(Utilities.ByteToMb(memObj.FreeBytes), 0, MidpointRounding.AwayFromZero) + " MB";
                lstRtn.Add(itemFree);
            
            TaskItem itemCached = new TaskItem();
            itemCached.Name =  DiagToolResources.MemoryCached;
            itemCached.Value = Math.Round(Utilities.ByteToMb(memObj.Cached), 0, MidpointRounding.AwayFromZero) + " MB";
            lstRtn.Add(itemCached);
            
        

                TaskItem itemModified = new TaskItem();
                itemModified.Name =  DiagToolResources.MemoryModified;
                itemModified.Value = Math.Round(Utilities.ByteToMb(memObj.ModifiedBytes), 0, MidpointRounding.AwayFromZero) + " MB";
                lstRtn.Add(itemModified);
            
            TaskItem itemInstalled = new TaskItem();
            itemInstalled.Name =   DiagToolResources.MemoryInstalled;
            itemInstalled.Value = Math.Round(Utilities.ByteToMb(memObj.Installed), 0, MidpointRounding.AwayFromZero) + " MB";
            lstRtn.Add(itemInstalled);
           
                TaskItem itemHardWare = new TaskItem();
                itemHardWare.Name =   DiagToolResources.MemoryHardwareReserved;
                itemHardWare.Value = Math.Round(Utilities.ByteToMb(memObj.HardwareReserved), 0, MidpointRounding.AwayFromZero) + " MB";
                lstRtn.Add(itemHardWare);

                TaskItem itemStandby = new TaskItem();
                itemStandby.Name =  DiagToolResources.MemoryStandBy;
                itemStandby.Value = Math.Round(Utilities.ByteToMb(memObj.StandbyBytes), 0, MidpointRounding.AwayFromZero) + " MB";
                lstRtn.Add(itemStandby);

            return lstRtn;
        }
    }
}
