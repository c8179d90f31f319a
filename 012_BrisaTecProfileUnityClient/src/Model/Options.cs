/*
 * Seven boolean switches for font, file association, drive, desktop, spooler and printer handling;
 * unlike most models here it has no Filter.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class Options
    {
        public virtual bool UserInstalledFonts { get; set; }

        public virtual bool SystemInstalledFonts { get; set; }

        public virtual bool UserFileAssociations { get; set; }

        public virtual bool MappedDriveRefresh { get; set; }

        public virtual bool DesktopRefresh { get; set; }

        public virtual bool RestartSpooler { get; set; }

        public virtual bool PrinterRefresh { get; set; }
    }
}
