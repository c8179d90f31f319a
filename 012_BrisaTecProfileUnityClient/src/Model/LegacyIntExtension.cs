/*
 * Translates enum integers between the current model and a legacy numbering. Per-type tables map a
 * current value to its legacy integer, so ConvertToLegacy looks up by key while
 * ConvertToCurrent(int, Type) searches by value; types without a table pass through unchanged. A
 * second, type-free table maps a legacy integer straight to a boxed enum member, which works
 * because the legacy numbers of the listed types do not overlap. Both tables are filled by the
 * static initializer and static constructor before any method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Model
{
    /// <summary>
    /// Extension methods on int; each call only reads the shared static tables.
    /// </summary>
    public static class LegacyIntExtension
    {
        /// <summary>
        /// Keyed by enum Type; each inner dictionary maps a current integer (key) to its legacy
        /// integer (value). Filled in the static constructor.
        /// </summary>
        private static readonly IDictionary<Type, IDictionary<int, int>> _legacyEnumOffset = new Dictionary<Type, IDictionary<int, int>>();

        /// <summary>
        /// Legacy integer to current enum member for five enum types sharing one key space; a
        /// repeated key would make Add throw during type initialization, surfacing as
        /// TypeInitializationException.
        /// </summary>
        private static readonly IDictionary<int, Enum> _legacyToCurrentOffset = new Dictionary<int, Enum>()
        {
            //FilterConditionType
            {1, FilterConditionType.GroupMembership},
            {2, FilterConditionType.PrimaryGroup},
            {3, FilterConditionType.Username},
            {4, FilterConditionType.TcpIpAddress},
            {5, FilterConditionType.HostName},
            {6, FilterConditionType.ComputerName},
            {7, FilterConditionType.MacAddress},
            {8, FilterConditionType.Domain},
            {9, FilterConditionType.LogonDomain},
            {10, FilterConditionType.LogonServer},
            {11, FilterConditionType.Site},
            {12, FilterConditionType.TsClientName},
            {13, FilterConditionType.TsSessionName},
            {28, FilterConditionType.CustomFunction},
            {29, FilterConditionType.OuUser},
            {30, FilterConditionType.OuComputer},
            {33, FilterConditionType.ViewClientName},
            {34, FilterConditionType.OsArchitecture},
            {35, FilterConditionType.ViewClientIp},
            {36, FilterConditionType.ViewClientMac},
            {37, FilterConditionType.ViewClientProtocol},
            {38, FilterConditionType.ViewClientType},
            {39, FilterConditionType.ViewUserDomain},
            {40, FilterConditionType.ViewUserName},
            {41, FilterConditionType.ViewMachineDomain},
            {42, FilterConditionType.EnvironmentVariable},
            {43, FilterConditionType.RegistryValue},
            {46, FilterConditionType.RegistryKeyExists},
            {47, FilterConditionType.File},
            {48, FilterConditionType.Directory},
            {51, FilterConditionType.IcaClientAddress},
            {52, FilterConditionType.IcaClientName},
            {55, FilterConditionType.ServiceExists},
            {56, FilterConditionType.ServiceRunning},
            {57, FilterConditionType.RegistryValueExists},
            {60, FilterConditionType.ProcessRunning},
            {63, FilterConditionType.DayAndTime},
            {69, FilterConditionType.LdapAttribute},
            {79, FilterConditionType.AzureGroupMembership},
            {68, FilterConditionType.MachineGroupMembership},
            
            //MachineClassFlag
            {14, MachineClassFlag.DesktopLaptop},
            {15, MachineClassFlag.TerminalServer},
            {16, MachineClassFlag.MemberServer},
            {17, MachineClassFlag.DomainController},
            {61, MachineClassFlag.Desktop},
            {62, MachineClassFlag.Laptop},


            //SystemEventFlag
            {58, SystemEventFlag.LogonLogoff},
            {59, SystemEventFlag.TriggerPoints},
            
                
            // OperatingSystemFlag
            {22, OperatingSystemFlag.Win2000},
            {23, OperatingSystemFlag.WinXp},
            {24, OperatingSystemFlag.Win2003},
            {27, OperatingSystemFlag.WinVista},
            {31, OperatingSystemFlag.Win2008},
            {32, OperatingSystemFlag.Win7},
            {44, OperatingSystemFlag.Win8},
            {49, OperatingSystemFlag.Win81},
            {45, OperatingSystemFlag.Win2012},
            {50, OperatingSystemFlag.Win2012R2},
            {70, OperatingSystemFlag.Win10},
            {71, OperatingSystemFlag.Win2016},
            {72, OperatingSystemFlag.Win2019},
            {76, OperatingSystemFlag.Win11},
            {77, OperatingSystemFlag.Win2022},

                
            // ConnectionFlag
            {25, ConnectionFlag.Lan},
            {26, ConnectionFlag.DialupVpn},
            {64, ConnectionFlag.RdpSession},
            {65, ConnectionFlag.IcaSession},
            {66, ConnectionFlag.PcoipSession},
            {67, ConnectionFlag.ConsoleSession},
            {73, ConnectionFlag.VmwareBlast},
            {74, ConnectionFlag.AwsAppStream},
            {75, ConnectionFlag.NutanixXi},
            {78, ConnectionFlag.AwsWSP},
        };

        /// <summary>
        /// Current to legacy, e.g. ConvertToLegacy(13, typeof(FilterConditionType)) returns 28. For
        /// a registered type, a value missing from its table makes the indexer throw
        /// KeyNotFoundException; this includes combined flag values such as 3 for ConnectionFlag,
        /// since only single bits are keys.
        /// </summary>
        public static int ConvertToLegacy(this int value, Type type)
        {
            if (_legacyEnumOffset.ContainsKey(type))
            {
                return _legacyEnumOffset[type][value];
            }

            // Unregistered types return the input unchanged; a null type throws
            // ArgumentNullException from ContainsKey.
            return value;
        }

        /// <summary>
        /// Legacy to current by finding the entry whose value matches and returning its key, e.g.
        /// legacy 68 with FilterConditionType gives 35. A legacy number absent from the table makes
        /// First throw InvalidOperationException.
        /// </summary>
        public static int ConvertToCurrent(this int value, Type type)
        {
            if (_legacyEnumOffset.ContainsKey(type))
            {
                // Linear search over the entries; values are unique within each table, so at most
                // one entry can match.
                return _legacyEnumOffset[type].First(x => x.Value == value).Key;
            }
            return value;

        }

        /// <summary>
        /// Type-free lookup: 61 returns MachineClassFlag.Desktop boxed as Enum, so the caller must
        /// check the runtime type to know which enum it received.
        /// </summary>
        public static Enum ConvertToCurrent(this int value)
        {
            if (_legacyToCurrentOffset.ContainsKey(value))
            {
                return _legacyToCurrentOffset[value];
            }

            // Unknown legacy numbers, such as 0, return null instead of throwing.
            return null;

        }

        /// <summary>
        /// Runs once before first use of the class; the field initializers above have already built
        /// _legacyToCurrentOffset.
        /// </summary>
        static LegacyIntExtension()
        {
            // Current values 0 to 12 map to legacy 1 to 13 in step, after which the legacy numbers
            // jump, e.g. 13 to 28 and 39 to 79.
            var filterConditionIntToModelFilter = new Dictionary<int, int>()
            {
                {0, 1},
                {1, 2},
                {2, 3},
                {3, 4},
                {4, 5},
                {5, 6},
                {6, 7},
                {7, 8},
                {8, 9},
                {9, 10},
                {10, 11},
                {11, 12},
                {12, 13},
                {13, 28},
                {14, 29},
                {15, 30},
                {16, 33},
                {17, 34},
                {18, 35},
                {19, 36},
                {20, 37},
                {21, 38},
                {22, 39},
                {23, 40},
                {24, 41},
                {25, 42},
                {26, 43},
                {27, 46},
                {28, 47},
                {29, 48},
                {30, 57},
                {31, 51},
                {32, 52},
                {33, 55},
                {34, 56},
                {36, 60},
                {37, 63},
                {35, 68},
                {38, 69},
                {39, 79}
            };

            // Rotates the three values: 0 goes to legacy 2, 1 to 0 and 2 to 1, so converting back
            // relies on the value search in ConvertToCurrent.
            var onOffFlagTypeIntToModelFilter = new Dictionary<int, int>()
            {
                {0, 2},
                {1, 0},
                {2, 1},
            };

            // Keys are single-bit flag values 1 to 32, each mapped to one legacy integer.
            var machineClassFlagIntToModelFilter = new Dictionary<int, int>()
            {
                {1, 14},
                {2, 15},
                {4, 16},
                {8, 17},
                {16, 61},
                {32, 62},
            };

            var systemEventFlagIntToModelFilter = new Dictionary<int, int>()
            {
                {1, 58},
                {2, 59}
            };

            // Keys follow bit order but legacy numbers do not: 64 maps to 45 while 128 maps to 44.
            var operatingSystemFlagIntToModelFilter = new Dictionary<int, int>()
            {
                { 1, 22},
                { 2, 23},
                { 4, 24},
                { 8, 27},
                { 16, 31},
                { 32, 32},
                { 128, 44},
                { 256, 49},
                { 64, 45},
                { 512, 50},
                { 1024, 70},
                { 2048, 71},
                { 4096, 72},
                { 8192, 76},
                { 16384, 77},
            };

            // Ten single-bit keys from 1 to 512.
            var connectionFlagIntToModelFilter = new Dictionary<int, int>()
            {
                { 1, 25},
                { 2, 26},
                { 4, 64},
                { 8, 65},
                { 16, 66},
                { 32, 67},
                { 64, 73},
                { 128, 74},
                { 256, 75},
                { 512, 78}
            };

            // Each type is added once; a second Add for the same type would throw
            // ArgumentException.
            _legacyEnumOffset.Add(typeof(FilterConditionType), filterConditionIntToModelFilter);
            _legacyEnumOffset.Add(typeof(OptionRuleType), onOffFlagTypeIntToModelFilter);
            _legacyEnumOffset.Add(typeof(MachineClassFlag), machineClassFlagIntToModelFilter);
            _legacyEnumOffset.Add(typeof(SystemEventFlag), systemEventFlagIntToModelFilter);
            _legacyEnumOffset.Add(typeof(OperatingSystemFlag), operatingSystemFlagIntToModelFilter);
            _legacyEnumOffset.Add(typeof(ConnectionFlag), connectionFlagIntToModelFilter);



         }

    }
}
