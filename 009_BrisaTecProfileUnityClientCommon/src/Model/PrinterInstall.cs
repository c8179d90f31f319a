/*
 * Names a printer to install under a Required Filter, giving the printer, its port, its driver and
 * the driver's INF path.
 */
using System.ComponentModel.DataAnnotations;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class PrinterInstall
{
	[Required]
	public virtual Filter Filter { get; set; }

	public virtual string PrinterName { get; set; }

	public virtual string PortName { get; set; }

	public virtual string PrinterDriver { get; set; }

	public virtual string PrinterDriverInfPath { get; set; }

	/// <summary>
	/// Prints the four properties as labelled lines joined by CRLF; a null property prints as empty
	/// text, because string concatenation treats null as empty.
	/// </summary>
	public override string ToString()
	{
		return "PrinterName: " + PrinterName + " \r\nPortName: " + PortName + "\r\nPrinterDriver: " + PrinterDriver + "\r\nPrinterDriverInfPath: " + PrinterDriverInfPath;
	}
}
