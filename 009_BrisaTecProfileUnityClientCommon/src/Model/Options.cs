/*
 * Seven plain refresh, font and file-association switches; WindowsOption carries the same seven
 * names with an Is prefix alongside its other settings.
 */
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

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
