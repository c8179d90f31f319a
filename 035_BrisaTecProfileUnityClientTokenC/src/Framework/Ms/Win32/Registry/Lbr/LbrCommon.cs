/*
 * Splits a full registry path at its last backslash into a key and a value name.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Ms.Win32.Registry.Lbr
{
    public static class LbrCommon
    {
        public static void SplitKeyValue(string fullKeyAndValue, out string fullKey, out string value)
        {
            var split = fullKeyAndValue.Split('\\');
            value = split[split.Length - 1];
            // Minus one drops the separator: "A\B\C" gives key "A\B" and value "C".
            fullKey = fullKeyAndValue.Substring(0, fullKeyAndValue.Length - value.Length - 1);
        }
    }
}
