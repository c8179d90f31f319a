/*
 * Pairs a Filter with a server name for time synchronisation.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class TimeSync
    {
        public virtual Filter Filter { get; set; }

        public virtual string Server { get; set; }
    }
}
