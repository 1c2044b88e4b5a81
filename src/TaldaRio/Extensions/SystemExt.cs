using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Extensions on .NET types: reading tables with a default, picking at random, walking with
    /// an index, enum and character conversions.
    /// </summary>
    public static class SystemExt
    {
        /// <summary>
        /// The value at key, or defaultValue when the key is missing (or the table is null).
        /// </summary>
        public static V GetOrDefault<K, V>(this IDictionary<K, V> dictionary, K key, V defaultValue = default(V))
        {
            V value;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The value at key as a T, or defaultValue when the key is missing or its value is not a
        /// T. Numbers are converted, so a stored long can be read as an int.
        /// </summary>
        public static T GetOrDefault<T>(this Hashtable table, object key, T defaultValue = default(T))
        {
            T value = defaultValue;
            return table.TryGet(key, ref value) ? value : defaultValue;
        }

        /// <summary>
        /// Writes the value at key as a T into value and returns true; returns false, leaving
        /// value as it was, when the key is missing or its value cannot be read as a T.
        /// </summary>
        public static bool TryGet<T>(this Hashtable table, object key, ref T value)
        {
            if (table == null || key == null || !table.ContainsKey(key))
            {
                return false;
            }

            object stored = table[key];
            if (stored is T)
            {
                value = (T)stored;
                return true;
            }

            if (stored is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// An item chosen at random (the engine's Random), or the default for an empty list.
        /// </summary>
        public static T PickRandom<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// The items, or none for null.
        /// </summary>
        public static IEnumerable<T> NullToEmpty<T>(this IEnumerable<T> items)
        {
            return items ?? new T[0];
        }

        /// <summary>
        /// Calls action with the index and the item, for each item in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<int, T> action)
        {
            int i = 0;
            foreach (T item in items)
            {
                action(i++, item);
            }
        }

        /// <summary>
        /// Folds the items in order into seed, giving f the index of each item too.
        /// </summary>
        public static A Aggregate<T, A>(this IEnumerable<T> items, A seed, Func<A, int, T, A> f)
        {
            A acc = seed;
            int i = 0;
            foreach (T item in items)
            {
                acc = f(acc, i++, item);
            }
            return acc;
        }

        /// <summary>
        /// The enum value with this number (numbers that name no value are kept as they are).
        /// Throws an ArgumentException when EnumType is not an enum.
        /// </summary>
        public static EnumType ToEnum<EnumType>(this int value)
        {
            return (EnumType)Enum.ToObject(typeof(EnumType), value);
        }

        /// <summary>
        /// The letter without its accent: 'ñ' gives 'n', 'É' gives 'E'; other characters stay.
        /// </summary>
        public static char RemoveDiacritic(this char c)
        {
            string decomposed = c.ToString().Normalize(System.Text.NormalizationForm.FormD);
            foreach (char part in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(part) != UnicodeCategory.NonSpacingMark)
                {
                    return part;
                }
            }
            return c;
        }
    }
}
