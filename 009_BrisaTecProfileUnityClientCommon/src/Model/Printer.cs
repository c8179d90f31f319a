/*
 * Describes one printer action on a shared printer under a Required Filter: the action and its
 * port, switches for auto-adding, defaulting and port capture, and whether to process the action
 * after login.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class Printer
{
	[Required]
	public virtual Filter Filter { get; set; }

	public virtual PrinterActionType Action { get; set; }

	public virtual bool ProcessActionPostLogin { get; set; }

	public virtual string SharedPrinter { get; set; }

	public virtual PrinterPortType Port { get; set; }

	public virtual bool AutoAdd { get; set; }

	public virtual bool SetAsDefault { get; set; }

	public virtual bool DoNotDefaultIfLocalIsDefault { get; set; }

	public virtual bool DoNotCapturePortIfLocalIsOnPort { get; set; }
}
