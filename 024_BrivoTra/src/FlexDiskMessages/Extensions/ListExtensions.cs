using System;
using System.Collections.Generic;

namespace FlexDiskMessages.Extensions
{
    public static class ListExtensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// Puts the list in a random order in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
