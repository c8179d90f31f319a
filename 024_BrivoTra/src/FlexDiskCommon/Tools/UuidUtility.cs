using Microsoft.Win32;

namespace FlexDisk.Common.Tools
{
    public static class UuidUtility
    {
        /// <summary>
        /// The SMBIOS UUID of this machine, which a VMware guest shares with its VM ("4231...",
        /// lower case). Windows keeps it as "{UUID}" in HardwareConfig's LastConfig. Empty when unknown.
        /// </summary>
        public static string GetGuestVmUuid()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\HardwareConfig"))
            {
                var uuid = key?.GetValue("LastConfig") as string ?? string.Empty;
                return uuid.Trim('{', '}').ToLowerInvariant();
            }
        }
    }
}
