using System.Collections.Generic;

namespace LorraVo.Core
{
    /// <summary>
    /// Extension methods the program calls with <c>using LorraVo.Core;</c>.
    /// </summary>
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// The first <paramref name="length"/> characters of the text (null stays null).
        /// </summary>
        public static string Truncate(this string value, int length)
        {
            return value == null || value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>
        /// Adds every item to the collection.
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// True for the default pair, e.g. what FirstOrDefault returns when nothing matched.
        /// </summary>
        public static bool IsDefault<TKey, TValue>(this KeyValuePair<TKey, TValue> pair)
        {
            return EqualityComparer<TKey>.Default.Equals(pair.Key, default(TKey)) && EqualityComparer<TValue>.Default.Equals(pair.Value, default(TValue));
        }
    }
}
