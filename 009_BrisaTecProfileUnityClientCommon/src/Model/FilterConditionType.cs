/*
 * Enumerates the kinds of conditions a filter can test, from group membership and network details
 * to registry, file, service, process, time, LDAP, Azure, PowerShell and DNS checks. Only the
 * first member is numbered; the other 43 follow by one each, so values run 0 to 43 in declaration
 * order. Each member has an EnumDescription Name, and the earlier ones also an empty Description.
 * Many names match LegacyType members but the numbers do not: GroupMembership is 0 here and 1
 * there.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum FilterConditionType
    {
        /// <summary>
        /// Inserting or reordering a member renumbers every member after it, changing what any
        /// number already held means.
        /// </summary>
        [EnumDescription(Name = "Group Membership", Description = "")]
        GroupMembership = 0,

        [EnumDescription(Name = "Primary Group", Description = "")]
        PrimaryGroup,

        [EnumDescription(Name = "Username", Description = "")]
        Username,

        [EnumDescription(Name = "TCP / IP Address", Description = "")]
        TcpIpAddress,

        [EnumDescription(Name = "Host Name", Description = "")]
        HostName,

        [EnumDescription(Name = "Computer Name", Description = "")]
        ComputerName,

        [EnumDescription(Name = "MAC Address", Description = "")]
        MacAddress,

        [EnumDescription(Name = "Domain", Description = "")]
        Domain,

        [EnumDescription(Name = "Logon Domain", Description = "")]
        LogonDomain,

        [EnumDescription(Name = "Logon Server", Description = "")]
        LogonServer,

        [EnumDescription(Name = "Site", Description = "")]
        Site,

        [EnumDescription(Name = "TS Client Name", Description = "")]
        TsClientName,

        [EnumDescription(Name = "TS Session Name", Description = "")]
        TsSessionName,

        /// <summary>
        /// Worked example of the positional count: CustomFunction is the fourteenth member, so its
        /// value is 13.
        /// </summary>
        [EnumDescription(Name = "Custom Function", Description = "")]
        CustomFunction,

        [EnumDescription(Name = "OU User", Description = "")]
        OuUser,

        [EnumDescription(Name = "OU Computer", Description = "")]
        OuComputer,

        [EnumDescription(Name = "View Client Name", Description = "")]
        ViewClientName,

        [EnumDescription(Name = "OS Architecture", Description = "")]
        OsArchitecture,

        [EnumDescription(Name = "View Client IP", Description = "")]
        ViewClientIp,

        [EnumDescription(Name = "View Client Mac", Description = "")]
        ViewClientMac,

        [EnumDescription(Name = "View Client Protocol", Description = "")]
        ViewClientProtocol,

        [EnumDescription(Name = "View Client Type", Description = "")]
        ViewClientType,

        [EnumDescription(Name = "View User Domain", Description = "")]
        ViewUserDomain,

        [EnumDescription(Name = "View User Name", Description = "")]
        ViewUserName,

        [EnumDescription(Name = "View Machine Domain", Description = "")]
        ViewMachineDomain,

        [EnumDescription(Name = "Environment Variable", Description = "")]
        EnvironmentVariable,

        [EnumDescription(Name = "Registry Value", Description = "")]
        RegistryValue,

        [EnumDescription(Name = "Registry Key Exists", Description = "")]
        RegistryKeyExists,

        [EnumDescription(Name = "File", Description = "")]
        File,

        [EnumDescription(Name = "Directory", Description = "")]
        Directory,

        [EnumDescription(Name = "Registry Value Exists", Description = "")]
        RegistryValueExists,

        [EnumDescription(Name = "ICA Client Address", Description = "")]
        IcaClientAddress,

        [EnumDescription(Name = "ICA Client Name", Description = "")]
        IcaClientName,

        [EnumDescription(Name = "Service Exists", Description = "")]
        ServiceExists,

        [EnumDescription(Name = "Service Running", Description = "")]
        ServiceRunning,

        /// <summary>
        /// From MachineGroupMembership (35) on, the attributes give only a Name; counting carries
        /// on unchanged, so ProcessRunning is 36 and DayAndTime 37.
        /// </summary>
        [EnumDescription(Name = "Machine Group Membership")]
        MachineGroupMembership,

        [EnumDescription(Name = "Process Running")]
        ProcessRunning,

        [EnumDescription(Name = "Day of Week / Time of Day")]
        DayAndTime,

        [EnumDescription(Name = "LDAP Attribute")]
        LdapAttribute,

        [EnumDescription(Name = "Azure User Group Membership")]
        AzureGroupMembership,

        [EnumDescription(Name = "Azure Tenet")]
        AzureTenet,

        [EnumDescription(Name = "PowerShell Script")]
        PowerShellScript,

        [EnumDescription(Name = "TS Client IP")]
        TsClientIp,

        /// <summary>
        /// DNSLookup is last at 43; names do not always match LegacyType exactly, for example
        /// RegistryKeyExists here against RegistryKey there.
        /// </summary>
        [EnumDescription(Name = "DNS Lookup")]
        DNSLookup
    }
}
