using System.Linq;
using System.Xml.Linq;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;


namespace BrisaTec.ProfileUnity.Client.Common.Files
{
    /// <summary>
    /// Writes the message queue, license server and license mode settings into the license service
    /// config under userSettings.
    /// </summary>
    public class BrisatecLicenseServiceExeConfig
    {
        public const string FileName = "BrisaTec.ProfileUnity.Client.License.Service.exe.config";

        public static void Update(ClientSettings clientSettings, string licenseServiceExeConfigFile)
        {
            var xmlFile = XDocument.Load(licenseServiceExeConfigFile);

            var settingsNodes = xmlFile.Descendants("userSettings").First().Descendants($@"{"BrisaTec.ProfileUnity.Client.License.Service.Properties.Settings"}").First();

            // The message queue and license mode values are stored as "" when null; the license
            // server value is passed through, and SetSettingValue maps null to "" whether or not the
            // setting already exists.
            SetSettingValue(settingsNodes, "MqConnectionString", clientSettings.MqConnectionString ?? "");

            SetSettingValue(settingsNodes, "LicenseServerConnectionString", clientSettings.LicenseServerConnectionString);

            SetSettingValue(settingsNodes, "LicenseMode", clientSettings.LicenseMode ?? "");

            xmlFile.Save(licenseServiceExeConfigFile);
        }

        /// <summary>
        /// If the setting exists the value is updated, otherwise the value will be added.
        /// </summary>
        /// <param name="settingsNode"></param>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        /// <param name="serializeAs"> Values: String, Xml, and Binary. Default: String.</param>
        private static void SetSettingValue(XElement settingsNode, string settingName, string value, string serializeAs = "String")
        {
            var settingNode = settingsNode.Descendants("setting").FirstOrDefault(x => x.Attribute("name")?.Value == settingName);


            if (settingNode == null)
            {
                // A new setting is built with a name, a serializeAs attribute and a value child,
                // the same shape that existing settings are read with.
                var setting = new XElement("setting");
                setting.SetAttributeValue(XName.Get("name"), settingName);
                setting.SetAttributeValue(XName.Get("serializeAs"), serializeAs);

                settingsNode.Add(setting);

                var value2 = new XElement("value");
                value2.Value = value ?? "";
                setting.Add(value2);

                return;
            }

            settingNode = settingNode.Descendants("value").First();

            settingNode.Value = value ?? "";
        }
    }
}
