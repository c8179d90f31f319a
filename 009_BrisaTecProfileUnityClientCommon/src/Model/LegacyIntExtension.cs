/*
 * Translates enum values between their current numbering and a legacy integer scheme. The static
 * constructor fills _legacyEnumOffset with, for each registered enum type, a map from current
 * value to legacy number. ConvertToLegacy reads that map forward and ConvertToCurrent(int, Type)
 * searches it backward. ConvertToCurrent(int) uses _legacyToCurrentOffset to turn a bare legacy
 * number into its enum member. FilterConditionType and the four flag types draw from one shared
 * numbering, so each legacy number names both a type and a member, while unregistered types pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public static class LegacyIntExtension
{
	/// <summary>
	/// Maps each enum type to its table of current value and legacy number; flag types list single
	/// bits only, so a combined value such as 1|2 has no entry.
	/// </summary>
	private static readonly IDictionary<Type, IDictionary<int, int>> _legacyEnumOffset = new Dictionary<Type, IDictionary<int, int>>();

	/// <summary>
	/// Maps a legacy number to its enum member across several types, using the same numbers as the
	/// tables in _legacyEnumOffset; for example, 14 is MachineClassFlag.DesktopLaptop here and the
	/// MachineClassFlag table maps 1 to 14. Keys must stay unique, because a repeated key makes Add
	/// throw while the type initializes.
	/// </summary>
	private static readonly IDictionary<int, Enum> _legacyToCurrentOffset = new Dictionary<int, Enum>
	{
		{ 1, FilterConditionType.GroupMembership },
		{ 2, FilterConditionType.PrimaryGroup },
		{ 3, FilterConditionType.Username },
		{ 4, FilterConditionType.TcpIpAddress },
		{ 5, FilterConditionType.HostName },
		{ 6, FilterConditionType.ComputerName },
		{ 7, FilterConditionType.MacAddress },
		{ 8, FilterConditionType.Domain },
		{ 9, FilterConditionType.LogonDomain },
		{ 10, FilterConditionType.LogonServer },
		{ 11, FilterConditionType.Site },
		{ 12, FilterConditionType.TsClientName },
		{ 13, FilterConditionType.TsSessionName },
		{ 28, FilterConditionType.CustomFunction },
		{ 29, FilterConditionType.OuUser },
		{ 30, FilterConditionType.OuComputer },
		{ 33, FilterConditionType.ViewClientName },
		{ 34, FilterConditionType.OsArchitecture },
		{ 35, FilterConditionType.ViewClientIp },
		{ 36, FilterConditionType.ViewClientMac },
		{ 37, FilterConditionType.ViewClientProtocol },
		{ 38, FilterConditionType.ViewClientType },
		{ 39, FilterConditionType.ViewUserDomain },
		{ 40, FilterConditionType.ViewUserName },
		{ 41, FilterConditionType.ViewMachineDomain },
		{ 42, FilterConditionType.EnvironmentVariable },
		{ 43, FilterConditionType.RegistryValue },
		{ 46, FilterConditionType.RegistryKeyExists },
		{ 47, FilterConditionType.File },
		{ 48, FilterConditionType.Directory },
		{ 51, FilterConditionType.IcaClientAddress },
		{ 52, FilterConditionType.IcaClientName },
		{ 55, FilterConditionType.ServiceExists },
		{ 56, FilterConditionType.ServiceRunning },
		{ 57, FilterConditionType.RegistryValueExists },
		{ 60, FilterConditionType.ProcessRunning },
		{ 63, FilterConditionType.DayAndTime },
		{ 69, FilterConditionType.LdapAttribute },
		{ 79, FilterConditionType.AzureGroupMembership },
		{ 68, FilterConditionType.MachineGroupMembership },
		{ 14, MachineClassFlag.DesktopLaptop },
		{ 15, MachineClassFlag.TerminalServer },
		{ 16, MachineClassFlag.MemberServer },
		{ 17, MachineClassFlag.DomainController },
		{ 61, MachineClassFlag.Desktop },
		{ 62, MachineClassFlag.Laptop },
		{ 58, SystemEventFlag.LogonLogoff },
		{ 59, SystemEventFlag.TriggerPoints },
		{ 22, OperatingSystemFlag.Win2000 },
		{ 23, OperatingSystemFlag.WinXp },
		{ 24, OperatingSystemFlag.Win2003 },
		{ 27, OperatingSystemFlag.WinVista },
		{ 31, OperatingSystemFlag.Win2008 },
		{ 32, OperatingSystemFlag.Win7 },
		{ 44, OperatingSystemFlag.Win8 },
		{ 49, OperatingSystemFlag.Win81 },
		{ 45, OperatingSystemFlag.Win2012 },
		{ 50, OperatingSystemFlag.Win2012R2 },
		{ 70, OperatingSystemFlag.Win10 },
		{ 82, OperatingSystemFlag.Win10IoT },
		{ 71, OperatingSystemFlag.Win2016 },
		{ 72, OperatingSystemFlag.Win2019 },
		{ 76, OperatingSystemFlag.Win11 },
		{ 83, OperatingSystemFlag.Win11IoT },
		{ 77, OperatingSystemFlag.Win2022 },
		{ 85, OperatingSystemFlag.Win2025 },
		{ 25, ConnectionFlag.Lan },
		{ 26, ConnectionFlag.DialupVpn },
		{ 64, ConnectionFlag.RdpSession },
		{ 65, ConnectionFlag.IcaSession },
		{ 66, ConnectionFlag.PcoipSession },
		{ 67, ConnectionFlag.ConsoleSession },
		{ 73, ConnectionFlag.VmwareBlast },
		{ 74, ConnectionFlag.AwsAppStream },
		{ 75, ConnectionFlag.NutanixXi },
		{ 78, ConnectionFlag.AwsDCV },
		{ 80, FilterConditionType.AzureTenet },
		{ 81, FilterConditionType.PowerShellScript },
		{ 84, FilterConditionType.TsClientIp }
	};

	/// <summary>
	/// Runs once before first use, after the field initializers, so _legacyEnumOffset already
	/// exists when each table is added; registering the same type twice would make Add throw.
	/// </summary>
	static LegacyIntExtension()
	{
		IDictionary<int, int> value = new Dictionary<int, int>
		{
			{ 0, 1 },
			{ 1, 2 },
			{ 2, 3 },
			{ 3, 4 },
			{ 4, 5 },
			{ 5, 6 },
			{ 6, 7 },
			{ 7, 8 },
			{ 8, 9 },
			{ 9, 10 },
			{ 10, 11 },
			{ 11, 12 },
			{ 12, 13 },
			{ 13, 28 },
			{ 14, 29 },
			{ 15, 30 },
			{ 16, 33 },
			{ 17, 34 },
			{ 18, 35 },
			{ 19, 36 },
			{ 20, 37 },
			{ 21, 38 },
			{ 22, 39 },
			{ 23, 40 },
			{ 24, 41 },
			{ 25, 42 },
			{ 26, 43 },
			{ 27, 46 },
			{ 28, 47 },
			{ 29, 48 },
			{ 30, 57 },
			{ 31, 51 },
			{ 32, 52 },
			{ 33, 55 },
			{ 34, 56 },
			{ 36, 60 },
			{ 37, 63 },
			{ 35, 68 },
			{ 38, 69 },
			{ 39, 79 },
			{ 40, 80 },
			{ 41, 81 },
			{ 42, 84 }
		};
		_legacyEnumOffset.Add(typeof(FilterConditionType), value);
		// OptionRuleType is only reordered within itself, so current 0, 1 and 2 become legacy 2, 0
		// and 1; these numbers lie outside the shared scheme and have no entry in
		// _legacyToCurrentOffset.
		IDictionary<int, int> value2 = new Dictionary<int, int>
		{
			{ 0, 2 },
			{ 1, 0 },
			{ 2, 1 }
		};
		_legacyEnumOffset.Add(typeof(OptionRuleType), value2);
		IDictionary<int, int> value3 = new Dictionary<int, int>
		{
			{ 1, 14 },
			{ 2, 15 },
			{ 4, 16 },
			{ 8, 17 },
			{ 16, 61 },
			{ 32, 62 }
		};
		_legacyEnumOffset.Add(typeof(MachineClassFlag), value3);
		IDictionary<int, int> value4 = new Dictionary<int, int>
		{
			{ 1, 58 },
			{ 2, 59 }
		};
		_legacyEnumOffset.Add(typeof(SystemEventFlag), value4);
		IDictionary<int, int> value5 = new Dictionary<int, int>
		{
			{ 1, 22 },
			{ 2, 23 },
			{ 4, 24 },
			{ 8, 27 },
			{ 16, 31 },
			{ 32, 32 },
			{ 128, 44 },
			{ 256, 49 },
			{ 64, 45 },
			{ 512, 50 },
			{ 1024, 70 },
			{ 32768, 82 },
			{ 2048, 71 },
			{ 4096, 72 },
			{ 8192, 76 },
			{ 65536, 83 },
			{ 16384, 77 },
			{ (int)OperatingSystemFlag.Win2025, 85 }
		};
		_legacyEnumOffset.Add(typeof(OperatingSystemFlag), value5);
		IDictionary<int, int> value6 = new Dictionary<int, int>
		{
			{ 1, 25 },
			{ 2, 26 },
			{ 4, 64 },
			{ 8, 65 },
			{ 16, 66 },
			{ 32, 67 },
			{ 64, 73 },
			{ 128, 74 },
			{ 256, 75 },
			{ 512, 78 }
		};
		_legacyEnumOffset.Add(typeof(ConnectionFlag), value6);
	}

	/// <summary>
	/// Forward lookup for a registered type: OperatingSystemFlag 1 gives 22 and FilterConditionType
	/// 35 gives 68. A value missing from that type's table throws KeyNotFoundException, and any
	/// unregistered type returns the value as is.
	/// </summary>
	public static int ConvertToLegacy(this int value, Type type)
	{
		if (_legacyEnumOffset.ContainsKey(type))
		{
			return _legacyEnumOffset[type][value];
		}
		return value;
	}

	/// <summary>
	/// Reverse lookup that scans the type's pairs for a matching legacy number, so ConnectionFlag
	/// legacy 64 gives 4. Each table's legacy numbers are distinct, so at most one pair matches,
	/// and First throws InvalidOperationException when none does.
	/// </summary>
	public static int ConvertToCurrent(this int value, Type type)
	{
		if (_legacyEnumOffset.ContainsKey(type))
		{
			return _legacyEnumOffset[type].First((KeyValuePair<int, int> x) => x.Value == value).Key;
		}
		return value;
	}

	/// <summary>
	/// Resolves a legacy number with no type given, so 25 gives ConnectionFlag.Lan; an unknown
	/// number, including the OptionRuleType numbers, returns null.
	/// </summary>
	public static Enum ConvertToCurrent(this int value)
	{
		if (_legacyToCurrentOffset.ContainsKey(value))
		{
			return _legacyToCurrentOffset[value];
		}
		return null;
	}
}
