namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of an appstreaminfo request. IconIndex is sent as 0 when it is left unset.
    /// </summary>
    public class AppStreamInfo
    {
        public string Id { get; set; }
        public string UserSid { get; set; }
        public string DisplayName { get; set; }
        public string LaunchPath { get; set; }
        public string LaunchParams { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconPath { get; set; }
        public int IconIndex { get; set; }
    }
}
