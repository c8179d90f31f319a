/*
 * Names four connection string kinds, with Default as the last value.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    public enum ConnectionStringType
    {
        MQConnectionString,
        LicensingConnectionString,
        FlexDiskConnectionString,
        Default
    }
}
