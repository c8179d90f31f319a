using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    /// <summary>
    /// The RegistryManager with a switch for the 32-bit view: when Access32BitRegistry is set,
    /// calls made with RegistryView.Default go to the 32-bit (WOW6432Node) registry.
    /// </summary>
    public class RegistryManagerNative : IRegistryManagerNative
    {
        private readonly RegistryManager _registryManager = new RegistryManager();

        /// <summary>
        /// This is read on every call, so changing it affects all later calls on this instance.
        /// </summary>
        public bool Access32BitRegistry { get; set; }

        /// <summary>
        /// Only RegistryView.Default is redirected. An explicit Registry64 or Registry32 passes
        /// through unchanged, so a caller can still reach the 64-bit view while Access32BitRegistry
        /// is set.
        /// </summary>
        private RegistryView View(RegistryView registryView)
        {
            return Access32BitRegistry && registryView == RegistryView.Default ? RegistryView.Registry32 : registryView;
        }

        public bool HasValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default) => _registryManager.HasValue(keyName, valueName, View(registryView));

        public string GetValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default) => _registryManager.GetValue(keyName, valueName, View(registryView));

        public void GetValue(string keyName, string valueName, out object value, out RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default) => _registryManager.GetValue(keyName, valueName, out value, out valueKind, View(registryView));

        public string[] GetValueNames(string keyName, RegistryView registryView = RegistryView.Default) => _registryManager.GetValueNames(keyName, View(registryView));

        public string[] GetSubKeys(string keyName, RegistryView registryView = RegistryView.Default) => _registryManager.GetSubKeys(keyName, View(registryView));

        public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, RegistryView registryView = RegistryView.Default) => _registryManager.SetValue(keyName, valueName, value, valueKind, View(registryView));

        public void DeleteValue(string keyName, string valueName, RegistryView registryView = RegistryView.Default) => _registryManager.DeleteValue(keyName, valueName, View(registryView));

        public void CreateSubKey(string keyName, RegistryView registryView = RegistryView.Default) => _registryManager.CreateSubKey(keyName, View(registryView));

        public void DeleteSubKeyTree(string keyName, RegistryView registryView = RegistryView.Default) => _registryManager.DeleteSubKeyTree(keyName, View(registryView));

        public bool HasKey(string keyName, RegistryView registryView = RegistryView.Default) => _registryManager.HasKey(keyName, View(registryView));

        /// <summary>
        /// These helpers take no view, so Access32BitRegistry has no effect on them.
        /// </summary>
        public void SplitRegistryKeyValue(string path, out string key, out string value) => _registryManager.SplitRegistryKeyValue(path, out key, out value);

        public byte[] StringToByteArray(string hex) => _registryManager.StringToByteArray(hex);

        public string ConvertStringToHex(string asciiString) => _registryManager.ConvertStringToHex(asciiString);
    }
}
