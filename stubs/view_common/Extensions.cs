// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stingray
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The value that every item shares, else the default; an empty sequence gives the default.
        /// </summary>
        public static T OnlyOrDefault<T>(this IEnumerable<T> items)
        {
            var distinct = items.Distinct().Take(2).ToList();
            return distinct.Count == 1 ? distinct[0] : default(T);
        }

        public static HashSet<T> ToSet<T>(this IEnumerable<T> items)
            => new HashSet<T>(items);

        public static ReadOnlyCollection<T> ToReadOnlyList<T>(this IEnumerable<T> items)
            => items.ToList().AsReadOnly();

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue default_value)
            => dictionary.TryGetValue(key, out var value) ? value : default_value;

        /// <summary>
        /// Puts a space before each capital that follows a lower-case letter or a digit, so
        /// "BoxShape" gives "Box Shape".
        /// </summary>
        public static string SpaceCamelCase(this string text)
            => Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])", " ");
    }
}
