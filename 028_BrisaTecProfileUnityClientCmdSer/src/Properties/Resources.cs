namespace BrisaTec.ProfileUnity.Client.CmdService.Properties
{
    /// <summary>
    /// Texts the service writes out. The first commit has no resource file: PreCache_Ini is the
    /// plainest client ini for the ApplicationLauncher module run, its field line with no launcher
    /// entries.
    /// </summary>
    internal static class Resources
    {
        internal static string PreCache_Ini =>
            "$scriptstart_app_field = \"filter_id\", \"app_filespec\", \"app_arguments\", \"app_timing\", \"app_hide\", \"app_async\", \"app_schedule\", \"app_weekly\", \"app_monthly\", \"app_date\", \"app_frequency\", \"app_uid\", \"app_tracking\", \"deelevate\"\r\n";
    }
}
