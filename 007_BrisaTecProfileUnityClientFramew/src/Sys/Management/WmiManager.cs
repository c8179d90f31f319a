using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Management {
    public class WmiManager : IWmiManager {

        /// <summary>
        /// Gets the operating system product suite: Sata Center, Datacenter, Enterprise, Windows 95/98/Me, NT4.0 Workstation, Personal, Server, 
        /// Microsoft Small Business Server.
        /// </summary>
        public ProductSuite OperatingSystemOsProductSuite {
            // The WMI value is a numeric string, so Enum.Parse maps it by number. An empty result
            // from the search throws.
            get { return Enumeration.Parse<ProductSuite>(SimpleManagementObjectSearch("OSProductSuite", "Win32_OperatingSystem")); }
        }

        /// <summary>
        /// Gets a short description of the object.
        /// </summary>
        public string OperatingSystemCaption {
            // An empty string is returned when there is no result, so Trim is safe here.
            get { return SimpleManagementObjectSearch("Caption", "Win32_OperatingSystem").Trim(); }
        }

        /// <summary>
        /// Gets the processor name.
        /// </summary>
        public string ProcessorName {
            // Only the first processor instance is read. On multi-socket machines the others are
            // ignored.
            get { return SimpleManagementObjectSearch("Name", "Win32_Processor"); }
        }

        /// <summary>
        /// Gets the current clock speed.
        /// </summary>
        public string ProcessorCurrentClockSpeed {
            get { return SimpleManagementObjectSearch("CurrentClockSpeed", "Win32_Processor"); }
        }
        
        /// <summary>
        /// Gets the current active role in the domain.
        /// </summary>
        public DomainRole ComputerSystemDomainRole {
            get { return Enumeration.Parse<DomainRole>(SimpleManagementObjectSearch("DomainRole", "Win32_ComputerSystem")); }
        }

        /// <summary>
        /// Gets the domain the computer is currently a part of.
        /// </summary>
        public string ComputerSystemDomain {
            get { return SimpleManagementObjectSearch("Domain", "Win32_ComputerSystem"); }
        }

        /// <summary>True when WMI lists at least one battery.</summary>
        public bool BatteryExists {
            get { return new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID FROM Win32_Battery").Get().Count > 0; }
        }

        /// <summary>
        /// True when a PCoIP session by that name exists: the PCoIP agent publishes its sessions as
        /// Win32_PerfRawData_TeradiciPerf_PCoIPSessionGeneralStatistics instances.
        /// </summary>
        public bool PcoipInUse(string pcoipSessionName) {
            return new ManagementObjectSearcher("root\\CIMV2", "SELECT Name FROM Win32_PerfRawData_TeradiciPerf_PCoIPSessionGeneralStatistics").Get()
                .Cast<ManagementObject>().Any(x => string.Equals((string)x["Name"], pcoipSessionName, System.StringComparison.OrdinalIgnoreCase));
        }

        public string Workgroup {
            get { return SimpleManagementObjectSearch("Workgroup", "Win32_ComputerSystem"); }
        }

        /// <summary>True when the machine is joined to a domain (PartOfDomain).</summary>
        public bool IsDomainUser {
            get { return SimpleManagementObjectSearch("PartOfDomain", "Win32_ComputerSystem") == "True"; }
        }

        public long TotalPhysicalMemory {
            get { return long.Parse(SimpleManagementObjectSearch("TotalPhysicalMemory", "Win32_ComputerSystem")); }
        }

        /// <summary>The MAC address of the enabled network adapter that holds the IP address, or "" when none does.</summary>
        public string MacAddress(string ipAddress) {
            var adapter = new ManagementObjectSearcher("root\\CIMV2", "SELECT IPAddress, MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True").Get()
                .Cast<ManagementObject>().FirstOrDefault(x => ((string[])x["IPAddress"] ?? new string[0]).Contains(ipAddress));
            return adapter == null ? "" : (string)adapter["MACAddress"];
        }

        /// <summary>Asks WMI for the process's owner (GetOwner); runningAs is "DOMAIN\\user".</summary>
        public bool IsProcessRunningAsSystem(int processId, out string runningAs) {
            runningAs = null;
            foreach (ManagementObject process in new ManagementObjectSearcher("root\\CIMV2", "SELECT Handle FROM Win32_Process WHERE ProcessId = " + processId).Get()) {
                var owner = new object[2];
                if (System.Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) != 0)
                    return false;
                runningAs = owner[1] + "\\" + owner[0];
                return string.Equals((string)owner[0], "SYSTEM", System.StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        public string SimpleManagementObjectSearch(string field, string table) {
            // Field and table are concatenated into the WQL text, so only plain identifiers are
            // allowed. Anything else returns "" without querying.
            if(!IsWqlIdentifier(field) || !IsWqlIdentifier(table))
                return "";

            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("root\\CIMV2", "SELECT " + field + " FROM " + table);
            System.Management.ManagementObjectCollection managementObjectCollection = searcher.Get();

            // Only the first returned instance is used. No instances, or a null property, both
            // give "".
            object value =
                managementObjectCollection.Cast<ManagementObject>()
                                          .Select(managementObject => managementObject[field])
                                          .FirstOrDefault();
            return value == null ? "" : value.ToString();
        }

        private static bool IsWqlIdentifier(string name) {
            // Allows an optional leading letter or underscore, then letters, digits and
            // underscores. For example, "Win32_Processor" passes and "Name, Caption" does not.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        public bool IsTerminalServer() {
            bool returnResult = false;

            // LicensingType is compared as text. Values not listed here, including "" when the
            // class is absent, give false.
            switch(SimpleManagementObjectSearch("LicensingType", "Win32_TerminalServiceSetting")) {
                case "1": //Not installed
                    returnResult = false;
                    break;
                case "2": //Remote Desktop in Application Mode with per-user Cals
                    returnResult = true;
                    break;
                case "4": //Remote Administration
                    returnResult = true;
                    break;
                case "5": //Remote Desktop in Application Mode with perdevice Cals
                    returnResult = true;
                    break;
            }

            return returnResult;
        }
    }
}
