/*
 * Reads system facts through WMI queries in the root\CIMV2 namespace. Each property runs a fresh
 * query through SimpleManagementObjectSearch, so nothing is cached between calls. That method
 * returns a value as a string. The two enum properties pass that string to Enumeration.Parse, and
 * IsTerminalServer maps one string to a boolean.
 */
using System;
using System.Linq;
using System.Management;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Management
{
	public class WmiManager : IWmiManager
	{
		public ProductSuite OperatingSystemOsProductSuite
		{
			get
			{
				return Enumeration.Parse<ProductSuite>(this.SimpleManagementObjectSearch("OSProductSuite", "Win32_OperatingSystem"));
			}
		}

		public string OperatingSystemCaption
		{
			get
			{
				return this.SimpleManagementObjectSearch("Caption", "Win32_OperatingSystem").Trim();
			}
		}

		public string ProcessorName
		{
			get
			{
				return this.SimpleManagementObjectSearch("Name", "Win32_Processor");
			}
		}

		public string ProcessorCurrentClockSpeed
		{
			get
			{
				return this.SimpleManagementObjectSearch("CurrentClockSpeed", "Win32_Processor");
			}
		}

		public DomainRole ComputerSystemDomainRole
		{
			get
			{
				return Enumeration.Parse<DomainRole>(this.SimpleManagementObjectSearch("DomainRole", "Win32_ComputerSystem"));
			}
		}

		public string ComputerSystemDomain
		{
			get
			{
				return this.SimpleManagementObjectSearch("Domain", "Win32_ComputerSystem");
			}
		}
        /// <summary>
        /// Builds the query by concatenation; for example, field "Name" and table "Win32_Processor"
        /// give "SELECT Name FROM Win32_Processor". Only the first instance returned is used, so
        /// any later processors are ignored.
        /// </summary>
        public string SimpleManagementObjectSearch(string field, string table)
        {
            object value = (from managementObject in new ManagementObjectSearcher("root\\CIMV2", string.Concat(new string[]
            {
                "SELECT ",
                field,
                " FROM ",
                table
            })).Get().Cast<ManagementObject>()
                            select managementObject[field]).FirstOrDefault<object>();
            // Null covers both an empty result set and an instance whose property is null; both
            // become an empty string.
            if (value == null)
            {
                return "";
            }
            return value.ToString();
        }

		public bool IsTerminalServer()
		{
			bool result = false;

			string licensingType = this.SimpleManagementObjectSearch("LicensingType", "Win32_TerminalServiceSetting");
            // "2", "4" and "5" give true; "1", any other value and the empty string give false.
            switch (licensingType)
            {
                case "1":
                    result = false;
                    break;
                case "2":
                    result = true;
                    break;
                case "4":
                    result = true;
                    break;
                case "5":
                    result = true;
                    break;
            }
			return result;
		}
	}
}
