/*
 * Internal portability format version with no display names. The values are implicit, so V2 is 1
 * and V3 is 2, not their version numbers.
 */
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.AzureCommon;

namespace BrisaTec.ProfileUnity.Client.Model
{
    internal enum PortabilityFormat
    {
        Unassigned = 0,
        V2,
        V3
    }
}
