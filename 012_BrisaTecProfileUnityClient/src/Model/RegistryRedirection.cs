/*
 * Maps a source hive and key to a target hive and key under a Filter.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class RegistryRedirection
    {
        public virtual Filter Filter { get; set; }

        public virtual RegistryHiveType SourceHive { get; set; }

        public virtual string SourceKey { get; set; }

        public virtual RegistryHiveType TargetHive { get; set; }

        public virtual string TargetKey { get; set; }
    }
}
