/*
 * Lists the kinds of condition a filter rule can test, as 40 contiguous values, 0 to 39, with
 * display names. LegacyType has the same conditions under other numbers, so values must be
 * converted by name and not by integer cast: LegacyType.Username is 3, and casting 3 here gives
 * TcpIpAddress. LegacyType's Windows version, machine class and connection members have no
 * counterpart here.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum FilterConditionType
    {
        /// <summary>
        /// GroupMembership is 0, so a condition type that was never set holds GroupMembership.
        /// </summary>
        [EnumDescription(Name = "Group Membership", Description = "")] GroupMembership = 0,
        [EnumDescription(Name = "Primary Group", Description = "")] PrimaryGroup = 1,
        [EnumDescription(Name = "Username", Description = "")] Username = 2,
        [EnumDescription(Name = "TCP / IP Address", Description = "")] TcpIpAddress = 3,

        [EnumDescription(Name = "Host Name", Description = "")] HostName = 4,
        [EnumDescription(Name = "Computer Name", Description = "")] ComputerName = 5,
        [EnumDescription(Name = "MAC Address", Description = "")] MacAddress = 6,
        [EnumDescription(Name = "Domain", Description = "")] Domain = 7,
        [EnumDescription(Name = "Logon Domain", Description = "")] LogonDomain = 8,
        [EnumDescription(Name = "Logon Server", Description = "")] LogonServer = 9,
        [EnumDescription(Name = "Site", Description = "")] Site = 10,
        [EnumDescription(Name = "TS Client Name", Description = "")] TsClientName = 11,
        [EnumDescription(Name = "TS Session Name", Description = "")] TsSessionName = 12,

        /// <summary>
        /// CustomFunction is 13 here but 28 in LegacyType; the gap between the two enums grows well
        /// beyond one after the first members.
        /// </summary>
        [EnumDescription(Name = "Custom Function", Description = "")] CustomFunction = 13,
        [EnumDescription(Name = "OU User", Description = "")] OuUser = 14,
        [EnumDescription(Name = "OU Computer", Description = "")] OuComputer = 15,

        [EnumDescription(Name = "View Client Name", Description = "")] ViewClientName = 16,
        [EnumDescription(Name = "OS Architecture", Description = "")] OsArchitecture = 17,
        [EnumDescription(Name = "View Client IP", Description = "")] ViewClientIp = 18,
        [EnumDescription(Name = "View Client Mac", Description = "")] ViewClientMac = 19,
        [EnumDescription(Name = "View Client Protocol", Description = "")] ViewClientProtocol = 20,
        [EnumDescription(Name = "View Client Type", Description = "")] ViewClientType = 21,
        [EnumDescription(Name = "View User Domain", Description = "")] ViewUserDomain = 22,
        [EnumDescription(Name = "View User Name", Description = "")] ViewUserName = 23,
        [EnumDescription(Name = "View Machine Domain", Description = "")] ViewMachineDomain = 24,

        [EnumDescription(Name = "Environment Variable", Description = "")] EnvironmentVariable = 25,
        [EnumDescription(Name = "Registry Value", Description = "")] RegistryValue = 26,

        /// <summary>
        /// RegistryKeyExists has no same-named member in LegacyType, whose nearest name is
        /// RegistryKey, so a conversion that matches names does not find it.
        /// </summary>
        [EnumDescription(Name = "Registry Key Exists", Description = "")] RegistryKeyExists = 27,
        [EnumDescription(Name = "File", Description = "")] File = 28,
        [EnumDescription(Name = "Directory", Description = "")] Directory = 29,

        [EnumDescription(Name = "Registry Value Exists", Description = "")] RegistryValueExists = 30,

        [EnumDescription(Name = "ICA Client Address", Description = "")] IcaClientAddress = 31,
        [EnumDescription(Name = "ICA Client Name", Description = "")] IcaClientName = 32,

        [EnumDescription(Name = "Service Exists", Description = "")] ServiceExists = 33,
        [EnumDescription(Name = "Service Running", Description = "")] ServiceRunning = 34,

        /// <summary>
        /// From this member to the end, the attributes set only Name and leave Description at
        /// whatever the attribute's default is.
        /// </summary>
        [EnumDescription(Name = "Machine Group Membership")]  MachineGroupMembership = 35,

        [EnumDescription(Name = "Process Running")] ProcessRunning = 36,

        [EnumDescription(Name = "Day of Week / Time of Day")] DayAndTime = 37,

        [EnumDescription(Name = "LDAP Attribute")] LdapAttribute = 38,

        [EnumDescription(Name = "Azure User Group Membership")] AzureGroupMembership = 39
    }
}
