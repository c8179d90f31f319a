/*
 * Names a printer, its port, driver and driver INF path to install under a Filter.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class PrinterInstall
    {
        public virtual Filter Filter { get; set; }

        public virtual string PrinterName { get; set; }

        public virtual string PortName { get; set; }

        public virtual string PrinterDriver { get; set; }

        public virtual string PrinterDriverInfPath { get; set; }
    }
}
