using System.Net.NetworkInformation;

namespace BrisaTec.ProfileUnity.Client.Framework.Diagnostic
{
    /// <summary>One hop of a trace route.</summary>
    public class TracertEntry
    {
        public int HopId { get; set; }
        public string Address { get; set; }
        public string Hostname { get; set; }
        public long ReplyTime { get; set; }
        public IPStatus ReplyStatus { get; set; }

        public override string ToString()
        {
            return string.Format("{0} | {1} | {2}", HopId,
                string.IsNullOrEmpty(Hostname) ? Address : Hostname + "[" + Address + "]",
                ReplyStatus == IPStatus.TimedOut ? "Request Timed Out." : ReplyTime + " ms");
        }
    }
}
