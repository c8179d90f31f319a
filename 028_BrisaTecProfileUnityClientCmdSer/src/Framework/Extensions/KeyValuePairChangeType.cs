/*
 * Names three kinds of change to a key/value pair: added, removed or changed.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Framework.Extensions
{
    public enum KeyValuePairChangeType
    {
        Added,
        Removed,
        Changed
    }
}
