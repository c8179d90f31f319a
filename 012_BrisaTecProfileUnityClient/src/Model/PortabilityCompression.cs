/*
 * Internal archive compression choice without display names. Unassigned is 0 and the later members
 * take 1, 2 and 3 by declaration order, so reordering them renumbers them.
 */
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.Reporting;
using BrisaTec.ProfileUnity.AzureCommon;

namespace BrisaTec.ProfileUnity.Client.Model
{
    internal enum PortabilityCompression
    {
        Unassigned = 0,
        SmallerArchives,
        FasterArchives,
        NoCompression
    }
}
