/*
 * Holds one registry value: name, raw bytes, mapped type and raw number.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    public class LbrV2Value
    {
        public byte[] Data;
        public string Name;
        public RegistryValueType Type;
        public uint TypeAsInt;
    }
}
