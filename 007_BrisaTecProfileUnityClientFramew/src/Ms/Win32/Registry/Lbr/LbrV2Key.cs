/*
 * Holds one registry key record: root, subkey path, combined path and values.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
    public class LbrV2Key
    {
        public string FullKey;
        public string Key;
        public RootKey RootKey;
        public System.Collections.Generic.List<LbrV2Value> Values;
    }
}
