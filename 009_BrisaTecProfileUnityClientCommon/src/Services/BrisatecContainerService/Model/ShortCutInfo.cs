namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// One shortcut in a jitcuts request. Id is null and NoCleanup is false unless a caller sets
    /// them.
    /// </summary>
    public class ShortCutInfo
    {
        public string Id { get; set; }
        public string ShortcutLocation { get; set; }
        public string Target { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconLocation { get; set; }
        public int IconIndex { get; set; }
        public bool NoCleanup { get; set; }
    }
}
