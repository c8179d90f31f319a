/*
 * Compares two dictionaries and lists each key that was added, changed or removed, together with
 * its old and new values. Keys of the new dictionary are scanned first for Added and Changed
 * entries, then keys of the old one for Removed ones, so the result holds those groups in that
 * order. Values are compared with Equals, so value types without an override compare by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework.Extensions
{
    public static class DictionaryExtensions
    {
        public static List<KeyValuePairChange<TKey, TValue>> DetermineChanges<TKey, TValue>(
            this Dictionary<TKey, TValue> oldDictonary, Dictionary<TKey, TValue> newDictonary) where TKey : class
            where TValue : class
        {
            var changedKeys = new List<KeyValuePairChange<TKey, TValue>>();
            // Either dictionary being null yields an empty list, not an exception.
            if (oldDictonary == null || newDictonary == null) return changedKeys;

            foreach (var newKeyValuePair in newDictonary)
            {
                var keyExist = oldDictonary.ContainsKey(newKeyValuePair.Key);

                var oldValue = keyExist ? oldDictonary[newKeyValuePair.Key] : default(TValue);
                var newValue = newKeyValuePair.Value;

                // Equals is tried in both directions so that a null on either side is handled. Old
                // "a" and new "a" is unchanged, old null and new "b" is changed, and both null is
                // unchanged.
                var changed = ((Func<bool>)(() =>
                {
                    // oldValue not null, equals check
                    if (oldValue != null && !oldValue.Equals(newValue)) return true;
                    // newValue not null, equals check
                    return newValue != null && !newValue.Equals(oldValue);
                }))();

                // A key already in the result is skipped, so no key is reported twice.
                var alreadyChanged = changedKeys.FirstOrDefault(x => x.Key == newKeyValuePair.Key) != null;

                // A key missing from the old dictionary is reported as Added even when its new
                // value is null.
                if (!keyExist)
                {
                    if (!alreadyChanged)
                        changedKeys.Add(new KeyValuePairChange<TKey, TValue>
                        {
                            Type = KeyValuePairChangeType.Added,
                            Key = newKeyValuePair.Key,
                            OldValue = default(TValue),
                            NewValue = newKeyValuePair.Value
                        });
                }
                else if (changed)
                {
                    if (!alreadyChanged)
                        changedKeys.Add(new KeyValuePairChange<TKey, TValue>
                        {
                            Type = KeyValuePairChangeType.Changed,
                            Key = newKeyValuePair.Key,
                            OldValue = oldValue,
                            NewValue = newKeyValuePair.Value
                        });
                }
            }

            // Keys still present in the new dictionary were handled in the first loop, so only
            // keys gone from it become Removed.
            foreach (var oldKeyValuePair in oldDictonary)
            {
                var keyExist = newDictonary.ContainsKey(oldKeyValuePair.Key);
                var alreadyChanged = changedKeys.FirstOrDefault(x => x.Key == oldKeyValuePair.Key) != null;
                if (!keyExist && !alreadyChanged)
                    changedKeys.Add(new KeyValuePairChange<TKey, TValue>
                    {
                        Type = KeyValuePairChangeType.Removed,
                        Key = oldKeyValuePair.Key,
                        OldValue = oldKeyValuePair.Value,
                        NewValue = default(TValue)
                    });
            }

            return changedKeys;
        }
    }
}
