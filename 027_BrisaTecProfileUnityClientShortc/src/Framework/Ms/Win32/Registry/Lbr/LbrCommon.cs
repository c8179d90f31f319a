/*
 * Splits a registry path at its last backslash: "HKEY_CURRENT_USER\Soft\Val" gives key
 * "HKEY_CURRENT_USER\Soft" and value "Val".
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Ms.Win32.Registry.Lbr
{
    public static class LbrCommon
    {
        public static void SplitKeyValue(string fullKeyAndValue, out string fullKey, out string value)
        {
            var parts = fullKeyAndValue.Split('\\');
            value = parts[parts.Length - 1];
            fullKey = fullKeyAndValue.Substring(0, fullKeyAndValue.Length - value.Length - 1);
        }
    }
}
