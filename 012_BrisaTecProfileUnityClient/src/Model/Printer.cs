/*
 * Printer action under a Filter: the shared printer and port, a post-login flag, whether to add it
 * automatically or make it default, and two flags that defer to a local printer.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class Printer
    {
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
}
