/*
 * Pairs a Filter with a path action and the full path it applies to.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public class Path
    {
        public virtual Filter Filter { get; set; }

        public virtual PathActionType Action { get; set; }

        public virtual string FullPath { get; set; }
    }
}
