namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray.Model
{
    /// <summary>
    /// One installed package as the tray shows it: icon file, display name, cache progress and
    /// whether local cache mode is on.
    /// </summary>
    public class FlexAppObject
    {
        public FlexAppObject(string icon, string name)
        {
            Icon = icon;
            Name = name;
        }

        public string Icon { get; }

        public string Name { get; }

        public double Percentage { get; set; }

        public bool LocalCacheEnabled { get; set; }

        public PuncPackage PuncPackage { get; set; }
    }
}
