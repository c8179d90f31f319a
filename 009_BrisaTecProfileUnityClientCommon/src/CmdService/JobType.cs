/*
 * Lists the job kinds used in data contracts, serialized by their EnumMember text; Trigger is 0
 * and is therefore the default.
 */
using System.Runtime.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.CmdService
{
    [DataContract]
    public enum JobType
    {
        [EnumMember(Value="Trigger")]
        Trigger = 0,
        
        [EnumMember(Value="VirtualDisk")]
        VirtualDisk = 1,
    }
}
