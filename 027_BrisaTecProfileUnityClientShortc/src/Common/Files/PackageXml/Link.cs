/*
 * Data for one shortcut, held in PackageXmlV2.Links. XmlSerializer writes each get/set property as
 * a child element named after the property.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Files.PackageXml
{
    public class Link
    {
        public string Location { get; set; }
        public int IconIndex { get; set; }
        public string IconLocation { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public int Hotkey { get; set; }
        public string Target { get; set; }
        public int ShowCommand { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
