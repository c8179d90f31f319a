/*
 * Numbers filter kinds in an older scheme that puts conditions, Windows versions, machine classes
 * and connection kinds in one list, with no display names. Values start at 1, so the default 0 is
 * not a named member, and the numbers 18 to 21 and 53 to 54 are unused.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum LegacyType
    {
        GroupMembership = 1,
        PrimaryGroup = 2,
        Username = 3,
        TcpIpAddress = 4,
        HostName = 5,
        ComputerName = 6,
        MacAddress = 7,
        Domain = 8,
        LogonDomain = 9,
        LogonServer = 10,
        Site = 11,
        TsClientName = 12,
        TsSessionName = 13,
        DesktopLaptop = 14,
        TerminalServer = 15,
        MemberServer = 16,
        DomainController = 17,
        Win2000 = 22,
        WinXp = 23,
        Win2003 = 24,
        Lan = 25,
        DialupVpn = 26,
        WinVista = 27,
        CustomFunction = 28,
        OuUser = 29,
        OuComputer = 30,
        Win2008 = 31,
        Win7 = 32,
        ViewClientName = 33,
        OsArchitecture = 34,
        ViewClientIp = 35,
        ViewClientMac = 36,
        ViewClientProtocol = 37,
        ViewClientType = 38,
        ViewUserDomain = 39,
        ViewUserName = 40,
        ViewMachineDomain = 41,
        EnvironmentVariable = 42,
        RegistryValue = 43,
        Win8 = 44,
        Win2012 = 45,
        RegistryKey = 46,
        File = 47,
        Directory = 48,
        Win81 = 49,
        Win2012R2 = 50,
        IcaClientAddress = 51,
        IcaClientName = 52,
        ServiceExists = 55,
        ServiceRunning = 56,
        RegistryValueExists = 57,
        IpAddressRange = 58,
        /// <summary>
        /// LogonLogoff shares 58 with IpAddressRange, so the two compare equal, both names parse to
        /// the same value, and ToString of 58 may return either name.
        /// </summary>
        LogonLogoff = 58,
        TriggerPoints = 59,
        ProcessRunning = 60,
        Desktop = 61,
        Laptop = 62,
        DateTime = 63,
        RdpSession = 64,
        IcaSession = 65,
        PcoipSession = 66,
        ConsoleSession = 67,
        MachineGroupMembership = 68,
        LdapAttribute = 69,
        Win10 = 70,
        Win2016 = 71,
        Win2019 = 72,
        VmwareBlast = 73,
        AwsAppStream = 74,
        NutanixXi = 75,
        Win11 = 76,
        Win2022 = 77,
        AwsWSP = 78,
        /// <summary>
        /// Each number here is fixed by its member, so a new member needs an unused one; 80 follows
        /// the highest.
        /// </summary>
        AzureGroupMembership = 79
    }
}
