// Stand-in for the platform's helpers (root namespace NationalInstruments); not part of the library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments
{
    public static class Verifier
    {
        public static void VerifyArgumentIsNotNull(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void VerifyArgumentIsNotNullOrEmpty(string argument, string name)
        {
            VerifyArgumentIsNotNull(argument, name);
            if (argument.Length == 0)
            {
                throw new ArgumentException("The value must not be empty.", name);
            }
        }
    }

    public static class GuardExtensions
    {
        public static T AssertType<T>(object value)
        {
            if (!(value is T typed))
            {
                throw new InvalidCastException("Expected a " + typeof(T).Name + ".");
            }

            return typed;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// The index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        public static int FindIndex<T>(this IList<T> list, Predicate<T> match) => list.IndexOf(item => match(item));

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        public static IEnumerable<T> ToSafeEnumerable<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static string GetSubstringOrSpan(this string text, int start) => text.Substring(start);

        public static string GetSubstringOrSpan(this string text, int start, int length) => text.Substring(start, length);
    }
}
