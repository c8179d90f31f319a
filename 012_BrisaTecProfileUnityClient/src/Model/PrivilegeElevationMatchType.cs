/*
 * Ways a privilege elevation rule matches its target: by text comparison (contains, equals, starts
 * with, ends with), by hash, or by signature, each with a display name.
 */
using BrisaTec.ProfileUnity.Common.Lib;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PrivilegeElevationMatchType
    {
        /// <summary>
        /// Contains is 0, so it is the default match type.
        /// </summary>
        [EnumDescription(Name = "Contains", Description = "")]
        Contains = 0,
        [EnumDescription(Name = "Equals", Description = "")]
        Equals = 1,
        [EnumDescription(Name = "Hash", Description = "")]
        Hash = 2,
        [EnumDescription(Name = "Starts With", Description = "")]
        StartsWith = 3,
        [EnumDescription(Name = "Ends With", Description = "")]
        EndsWith = 4,
        [EnumDescription(Name = "Signed", Description = "")]
        Signed = 5,
    }
}
