using System.Collections.Concurrent;

namespace ZenroRio.Extensions
{
    public static class ConcurrentDictionaryExtension
    {
        private const int SessionKey = 0; //Same as the root
        /// <summary>
        /// Tracks live sessions as both key and value. Key -1 marks an unmount and key 0 is the
        /// root session.
        /// </summary>
        public static void AddSession(this ConcurrentDictionary<int, int> dictionary, int session)
        {
            //Note: session of -1 is the unmount so clear, don't actually add
            if (session == -1)
            {
                // An unmount clears every session and leaves only the -1 marker.
                dictionary.Clear();
                dictionary.TryAdd(-1, -1);
                return;
            }

            //Remove unmount flag if present
            dictionary.TryRemove(-1, out _);
            
            //Always make sure the root session is present.
            dictionary.TryAdd(SessionKey, SessionKey);
            //Add the new session if it doesn't exist in our dictionary.
            dictionary.TryAdd(session, session);
        }
        
        /// <summary>
        /// Removes a session from the dictionary and returns true if the session was removed, false if the session did not exist.
        /// </summary>
        /// <param name="dictionary">The dictionary to remove the session from.</param>
        /// <param name="session">The session to remove from the dictionary.</param>
        /// <returns>A value indicating whether the session existed and was removed.</returns>
        public static bool RemoveSession(this ConcurrentDictionary<int, int> dictionary, int session)
        {
            // Session 0 and the -1 marker can be removed the same way as any other key.
            return dictionary.TryRemove(session, out _);
        }
    }
}
