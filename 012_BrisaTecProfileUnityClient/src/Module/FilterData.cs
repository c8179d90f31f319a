/*
 * Holds the criteria fields that a filter check reads: session and connection details, client and
 * machine identity, remote-client data for View and ICA sessions, organizational units and group
 * memberships, Azure groups, and a nested set of Active Directory details. FilterData has only
 * auto-properties with no logic, so all behavior lives in the code that fills and reads it.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module
{
    public class FilterData
    {
        /// <summary>
        /// Nullable like the other enum and bool fields, so null means no value was set. This is
        /// distinct from every defined enum member, including one whose value is zero.
        /// </summary>
        public ConnectionFlag? ConnectionFlagFlag { get; set; }
        public SystemEventFlag? SystemEventFlag { get; set; }
        /// <summary>
        /// Uses the same ConnectionFlag enum type as ConnectionFlagFlag but is a separate value.
        /// </summary>
        public ConnectionFlag? SessionType { get; set; }
        public string SessionName { get; set; }
        public string ProuSessionId { get; set; }
        public MachineClassFlag? MachineClassFlag { get; set; }
        public OperatingSystemFlag? OperatingSystemFlag { get; set; }
        public string ComputerName { get; set; }
        public string Domain { get; set; }
        public string HostName { get; set; }
        public string LogonDomain { get; set; }
        public string LogonServer { get; set; }
        public string MacAddress { get; set; }
        public string OsArchitecture { get; set; }
        public string TcpIpAddress { get; set; }
        public string TsClientName { get; set; }
        public string TsClientIp { get; set; }
        public string Username { get; set; }

        public string ViewClientIp { get; set; }
        public string ViewClientMac { get; set; }
        public string ViewClientName { get; set; }
        public string ViewClientProtocol { get; set; }
        public string ViewClientType { get; set; }
        public string ViewMachineDomain { get; set; }
        public string ViewUserDomain { get; set; }
        public string ViewUserName { get; set; }

        public string IcaClientAddress { get; set; }
        public string IcaClientName { get; set; }

        /// <summary>
        /// Null means not set, which is distinct from an explicit false.
        /// </summary>
        public bool? PcoipInUse { get; set; }

        public string OuUser { get; set; }
        public string OuComputer { get; set; }

        public string PrimaryGroup { get; set; }
        public string MachineGroupMembershipPrincipals { get; set; }
        public string UserGroups { get; set; }

        /// <summary>
        /// String-to-string map, unlike the other group fields, which are single strings.
        /// </summary>
        public Dictionary<string, string> AzureUserGroups { get; set; }

        /// <summary>
        /// Reference to a separate ActiveDirectoryDetails object, and null when none is attached.
        /// </summary>
        public ActiveDirectoryDetails AdDetails { get; set; }
    }

    /// <summary>
    /// Plain set of Active Directory string properties attached to FilterData through AdDetails.
    /// </summary>
    public class ActiveDirectoryDetails
    {
        public string DomainDNSName { get; set; }
        public string ComputerName { get; set; }
        public string ForestDNSName { get; set; }
        public string PDCRoleOwner { get; set; }
        public string SchemaRoleOwner { get; set; }
        public string SiteName { get; set; }
        public string UserName { get; set; }

    }
}
