/*
 * Lists condition and machine kinds by fixed numbers, with no EnumDescription attributes. Its
 * names overlap those in FilterConditionType, ConnectionFlag and MachineClassFlag, but its numbers
 * are its own, so values line up with those types only by name.
 */
using System;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum LegacyType
    {
        /// <summary>
        /// Counting starts at 1, so 0 names no member; the implicit run reaches 17 at
        /// DomainController.
        /// </summary>
        GroupMembership = 1,
        PrimaryGroup,
        Username,
        TcpIpAddress,
        HostName,
        ComputerName,
        MacAddress,
        Domain,
        LogonDomain,
        LogonServer,
        Site,
        TsClientName,
        TsSessionName,
        DesktopLaptop,
        TerminalServer,
        MemberServer,
        DomainController,
        /// <summary>
        /// Win2000 jumps to 22, leaving 18 to 21 unnamed; the count then runs on to IcaClientName
        /// at 52.
        /// </summary>
        Win2000 = 22,
        WinXp,
        Win2003,
        Lan,
        DialupVpn,
        WinVista,
        CustomFunction,
        OuUser,
        OuComputer,
        Win2008,
        Win7,
        ViewClientName,
        OsArchitecture,
        ViewClientIp,
        ViewClientMac,
        ViewClientProtocol,
        ViewClientType,
        ViewUserDomain,
        ViewUserName,
        ViewMachineDomain,
        EnvironmentVariable,
        RegistryValue,
        Win8,
        Win2012,
        RegistryKey,
        File,
        Directory,
        Win81,
        Win2012R2,
        IcaClientAddress,
        IcaClientName,
        /// <summary>
        /// ServiceExists jumps to 55, leaving 53 and 54 unnamed.
        /// </summary>
        ServiceExists = 55,
        ServiceRunning,
        RegistryValueExists,
        IpAddressRange,
        LogonLogoff = 58,
        TriggerPoints,
        ProcessRunning,
        Desktop,
        Laptop,
        DateTime,
        RdpSession,
        IcaSession,
        PcoipSession,
        ConsoleSession,
        MachineGroupMembership,
        LdapAttribute,
        Win10,
        Win2016,
        Win2019,
        VmwareBlast,
        AwsAppStream,
        NutanixXi,
        Win11,
        Win2022,
        AwsDCV,
        AzureGroupMembership,
        AzureTenant,
        PowerShellScript,
        Win10IoT,
        Win11IoT,
        TsClientIp,
        /// <summary>
        /// Win2025 ends the list at 85; inserting a member mid-list would shift all later implicit
        /// values.
        /// </summary>
        Win2025,
    }
}
