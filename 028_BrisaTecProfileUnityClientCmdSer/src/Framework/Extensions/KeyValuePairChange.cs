// suppress 'Missing XML comment for publicly visible type' warnings
#pragma warning disable 1591

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework.Extensions
{
    /// <summary>
    /// One difference reported by DetermineChanges. For Added, OldValue is default; for Removed,
    /// NewValue is default.
    /// </summary>
    public class KeyValuePairChange<TKey, TValue>
    {
        public KeyValuePairChangeType Type { get; set; }
        public TKey Key { get; set; }
        public TValue OldValue { get; set; }
        public TValue NewValue { get; set; }
    }
}
