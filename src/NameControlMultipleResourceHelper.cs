/*
 * Converts between a list of resources and a selection string in which entries are separated by
 * commas and runs of consecutively numbered names with the same prefix are collapsed into ranges
 * such as "ai0:2". ConvertItemsToSelectionString walks the items once, keeping the prefix and
 * number of the previous numbered item so it can extend a run or close it. Outside the None mode,
 * the resource-typed and string-typed ConvertSelectionStringToItems overloads share one generic
 * parser. That parser splits the text at separators found by CalculateEndOfResourceText and is
 * given delegates to look up or create an entry and to compare an entry with text. The
 * MultipleSelectionModes flags decide which characters count as separators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls
{
#pragma warning disable CS0618
#pragma warning disable CS3030
#pragma warning disable CS0419
#pragma warning disable CS1591
    [CLSCompliant(false)]
    public static class NameControlMultipleResourceHelper
    {
        /// <summary>
        /// Writes IONameControlResource items by their Text, since useResourceValues is passed as
        /// false.
        /// </summary>
        public static string ConvertItemsToSelectionString(IList itemsList,
            MultipleSelectionModes multipleSelectionTypes)
        {
            return ConvertItemsToSelectionString(itemsList, false, multipleSelectionTypes);
        }

        /// <summary>
        /// Example with Range|List and items ai0, ai1, ai2, ao5: ai0 is written in full; ai1 and
        /// ai2 each extend the run and write nothing; ao5 has a different prefix, so ":2" closes
        /// the run, then ",ao5" is appended, giving "ai0:2,ao5".
        /// </summary>
        public static string ConvertItemsToSelectionString(
            IList itemsList, bool useResourceValues, MultipleSelectionModes multipleSelectionTypes)
        {
            var sb = new StringBuilder();

            string previousResourcePrefix = null;
            // The previous state starts with no prefix and the sentinel number, so the first
            // numbered item can never be taken as continuing a run.
            var previousResourceNumber = _minResourceNumber;
            var previousRangeStarted = false;

            var isFirstResourceInList = true;

            // Only the first item's type picks the reader for every item; items that are not
            // strings read as null under the default.
            Func<object, string> getResourceString = item => item as string;

            if (itemsList.Count > 0 && itemsList[0] is IONameControlResource)
            {
                getResourceString = useResourceValues
                    ? item => ((IONameControlResource)item).Value
                    : item => ((IONameControlResource)item).Text;
            }

            foreach (var item in itemsList)
            {
                var writeAsEntry = true;

                var resourceText = getResourceString(item);

                // Without the Range flag no run is tracked, and every item is written as its own
                // entry.
                if ((multipleSelectionTypes & MultipleSelectionModes.Range) == MultipleSelectionModes.Range)
                {
                    var match = _resourceNumber.Match(resourceText);

                    if (match.Success)
                    {
                        var resourcePrefix = match.Groups["start"].Captures[0].Value;

                        // NumberStyles.None accepts digits only, so numbers are never negative; a
                        // number too large for int fails here and the item is written in full with
                        // the run state left unchanged.
                        if (int.TryParse(
                            match.Groups["number"].Captures[0].Value,
                            NumberStyles.None,
                            CultureInfo.InvariantCulture,
                            out var resourceNumber))
                        {
                            // if previous resource is in range
                            if (resourcePrefix == previousResourcePrefix && resourceNumber == previousResourceNumber + 1)
                            {
                                // The item joins the run and nothing is appended yet; the run's
                                // last number is written only when the run closes.
                                previousResourceNumber = resourceNumber;
                                writeAsEntry = false;
                                previousRangeStarted = true;
                            }
                            else
                            {
                                // A run that was open is closed by appending ':' and its last
                                // number; the prefix and sentinel checks rule out the case where
                                // no numbered item came before.
                                if (!string.IsNullOrEmpty(previousResourcePrefix) &&
                                    previousResourceNumber != _minResourceNumber &&
                                    previousRangeStarted)
                                {
                                    sb.Append(':');
                                    sb.Append(previousResourceNumber.ToString(CultureInfo.InvariantCulture));
                                }

                                // This item may start a new run; it is itself written in full
                                // below because writeAsEntry is still true.
                                previousResourcePrefix = resourcePrefix;
                                previousResourceNumber = resourceNumber;
                                previousRangeStarted = false;
                            }
                        }
                    }
                }

                if (writeAsEntry)
                {
                    if (previousRangeStarted)
                    {
                        // close the open range before an item that cannot continue it
                        sb.Append(':');
                        sb.Append(previousResourceNumber.ToString(CultureInfo.InvariantCulture));
                        // Clearing the prefix stops a later numbered item from continuing a run
                        // across this entry.
                        previousResourcePrefix = null;
                        previousRangeStarted = false;
                    }

                    if (!isFirstResourceInList)
                    {
                        // A second entry needs the List flag; with Range alone, items such as ai0
                        // then ai2 (a gap) throw here.
                        if ((multipleSelectionTypes & MultipleSelectionModes.List) != MultipleSelectionModes.List)
                        {
                            throw ExceptionBuilderBase.InvalidArgument(nameof(multipleSelectionTypes), "Passed a list of resources in that can't be represented as a Range, but did not enable a comma separated list");
                        }

                        sb.Append(',');
                    }

                    sb.Append(resourceText);
                }

                // Set after every item, written or not, so each later entry is preceded by a
                // comma.
                isFirstResourceInList = false;
            }

            // Closes a run still open at the end of the list, e.g. ai0, ai1 gives "ai0:1".
            if (!string.IsNullOrEmpty(previousResourcePrefix) &&
                previousResourceNumber != _minResourceNumber &&
                previousRangeStarted)
            {
                sb.Append(':');
                sb.Append(previousResourceNumber.ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }

        /// <summary>
        /// In None mode the whole selection is one name: the first resource with equal Text, else a
        /// new resource when undefined names are allowed, else an empty list.
        /// </summary>
        public static IList<IONameControlResource> ConvertSelectionStringToItems(
            string selection,
            IList<IONameControlResource> resources,
            bool allowUndefinedNames,
            MultipleSelectionModes multipleSelection)
        {
            if (multipleSelection == MultipleSelectionModes.None)
            {
                var resourcesList = new List<IONameControlResource>();

                var resource = resources.Where(r => r.Text == selection);
                if (resource.Any())
                {
                    resourcesList.Add(resource.First());
                }
                else if (allowUndefinedNames)
                {
                    resourcesList.Add(new IONameControlResource(selection));
                }

                return resourcesList;
            }

            return ConvertSelectionStringToItems(
                selection,
                resources,
                allowUndefinedNames,
                GetOrCreateResource,
                CompareResourceToString,
                multipleSelection);
        }

        /// <summary>
        /// Same rules as the resource overload, matching strings by ordinal equality.
        /// </summary>
        public static IList<string> ConvertSelectionStringToItems(
            string selection,
            IList<string> resources,
            bool allowUndefinedNames,
            MultipleSelectionModes multipleSelection)
        {
            if (multipleSelection == MultipleSelectionModes.None)
            {
                var resourcesList = new List<string>();

                var resource = resources.Where(r => r == selection);
                if (resource.Any())
                {
                    resourcesList.Add(resource.First());
                }
                else if (allowUndefinedNames)
                {
                    resourcesList.Add(selection);
                }

                return resourcesList;
            }

            return ConvertSelectionStringToItems(
                selection,
                resources,
                allowUndefinedNames,
                GetOrCreateResource,
                CompareResourceToString,
                multipleSelection);
        }

        /// <summary>
        /// Example with "ai0:2,ao5", Range|List, and resources ai0..ai3, ao5: the ':' at 3 reads
        /// "2" as the range end, which is not a resource, so the prefix "ai" is added to get ai2 at
        /// index 2; indices 0 to 2 are added; then "ao5" after the comma is added by the trailing
        /// step.
        /// </summary>
        internal static IList<T> ConvertSelectionStringToItems<T>(
            string selection,
            IList<T> resources,
            bool allowUndefinedNames,
            GetOrCreateResourceDelegate<T> create,
            CompareResourceToStringDelegate<T> compare,
            MultipleSelectionModes multipleSelection)
        {
            var list = new List<T>();
            // Returns -1 for empty text, for None mode, or when no separator is present, which
            // sends control to the single-entry branch below.
            var separatorPos = CalculateEndOfResourceText(selection, 0, multipleSelection);
            if (separatorPos != -1)
            {
                var beginningPos = 0;
                while (separatorPos != -1)
                {
                    var resourceText = selection.Substring(beginningPos, separatorPos - beginningPos);
                    var separator = selection[separatorPos];
                    if (separator == ':')
                    {
                        var rangeBeginningResourceText = resourceText;

                        // The range end runs to the next separator or the end of the text; at the
                        // end, beginningPos is set to the length so the trailing step adds nothing
                        // twice.
                        beginningPos = separatorPos + 1;
                        separatorPos = CalculateEndOfResourceText(selection, separatorPos + 1, multipleSelection);
                        if (separatorPos != -1)
                        {
                            resourceText = selection.Substring(beginningPos, separatorPos - beginningPos);
                        }
                        else
                        {
                            resourceText = selection.Substring(beginningPos);
                            beginningPos = selection.Length;
                        }

                        // deal with "ai3:31" syntax for "ai3:ai31"
                        var rangeBeginningResourceIndex = resources.IndexOf(resource => compare(resource, rangeBeginningResourceText));
                        // Both ends are located by position in resources, so a range follows the
                        // list's order, not numeric order.
                        var rangeEndingResourceIndex = resources.IndexOf(resource => compare(resource, resourceText));
                        if (rangeEndingResourceIndex == -1)
                        {
                            var matchBeginning = _resourceNumber.Match(rangeBeginningResourceText);

                            // Handles a bare number after ':' by borrowing the start's prefix, so
                            // "ai3:31" looks up ai31.
                            if (matchBeginning.Success &&
                                uint.TryParse(resourceText, out var rangeEndingResourceNumber))
                            {
                                var rangeBeginningResourcePrefix = matchBeginning.Groups["start"].Captures[0].Value;

                                resourceText = rangeBeginningResourcePrefix + resourceText;

                                rangeEndingResourceIndex = resources.IndexOf(resource => compare(resource, resourceText));
                            }
                        }

                        // Only a forward range whose start is known expands; a reversed, one-name
                        // or unknown range adds whatever create returns for a null name with
                        // undefined names disallowed.
                        if (rangeEndingResourceIndex > rangeBeginningResourceIndex && rangeBeginningResourceIndex >= 0)
                        {
                            list.AddRange(GetRange(resources, rangeBeginningResourceIndex, rangeEndingResourceIndex - rangeBeginningResourceIndex + 1));
                        }
                        else
                        {
                            list.Add(create(null, resources, false));
                        }
                    }
                    else if (separator == ',')
                    {
                        // Text before a comma is one entry, found or created by the delegate.
                        list.Add(create(resourceText, resources, allowUndefinedNames));
                    }

                    if (separatorPos != -1)
                    {
                        // After a range, separatorPos already points past the range end, so this
                        // skips that separator and looks for the next one.
                        beginningPos = separatorPos + 1;
                        separatorPos = CalculateEndOfResourceText(selection, beginningPos, multipleSelection);
                    }
                }

                // Adds the last entry that follows the final separator.
                if (separatorPos == -1 && beginningPos < selection.Length)
                {
                    var resourceText = selection.Substring(beginningPos);
                    list.Add(create(resourceText, resources, allowUndefinedNames));
                }
            }
            else if (!string.IsNullOrWhiteSpace(selection))
            {
                // With no separator the whole text is one entry; null, empty or whitespace-only
                // text yields an empty list.
                list.Add(create(selection, resources, allowUndefinedNames));
            }

            return list;
        }

        internal delegate T GetOrCreateResourceDelegate<T>(string resourceName, IList<T> resources, bool allowUndefinedNames);

        internal delegate bool CompareResourceToStringDelegate<T>(T resource, string stringToCompare);

        /// <summary>
        /// Returns the first resource with matching Text; null when none matches and undefined
        /// names are not allowed.
        /// </summary>
        private static IONameControlResource GetOrCreateResource(
            string resourceName, IList<IONameControlResource> resources, bool allowUndefinedNames)
        {
            var resource = resources.FirstOrDefault(r => r.Text == resourceName);
            if (resource == null && allowUndefinedNames)
            {
                resource = new IONameControlResource(resourceName);
            }

            return resource;
        }

        /// <summary>
        /// Returns the matching string, or the name itself when undefined names are allowed.
        /// </summary>
        private static string GetOrCreateResource(
            string resourceName, IList<string> resources, bool allowUndefinedNames)
        {
            var resource = resources.FirstOrDefault(r => r == resourceName);
            if (resource == null && allowUndefinedNames)
            {
                resource = resourceName;
            }

            return resource;
        }

        internal static bool CompareResourceToString(IONameControlResource resource, string stringToCompare)
        {
            return resource.Text == stringToCompare;
        }

        internal static bool CompareResourceToString(string resource, string stringToCompare)
        {
            return resource == stringToCompare;
        }

        /// <summary>
        /// Gives the start index of the entry that holds position, one past the last separator
        /// before it; e.g. "ai0,ai1" at position 5 searches "ai0," and returns 4.
        /// </summary>
        public static int CalculateBeginningOfResourceText(
            string text, int position, MultipleSelectionModes multipleSelection)
        {
            if (position <= 0 || string.IsNullOrEmpty(text) || multipleSelection == MultipleSelectionModes.None)
            {
                return 0;
            }

            return text.Substring(0, position - 1)
                .LastIndexOfAny(GetMultipleSelectionSeparators(multipleSelection)) + 1;
        }

        /// <summary>
        /// Returns the index of the next separator at or after position, or -1; a "::" pair is
        /// skipped, so "a::b,c" from 0 returns 4.
        /// </summary>
        public static int CalculateEndOfResourceText(string text, int position, MultipleSelectionModes multipleSelection)
        {
            if (string.IsNullOrEmpty(text) || multipleSelection == MultipleSelectionModes.None)
            {
                return -1;
            }

            var index = text.IndexOfAny(GetMultipleSelectionSeparators(multipleSelection), position);
            if (index >= 0 &&
                string.Compare(text, index, _doubleColon, 0, _doubleColon.Length, StringComparison.Ordinal) == 0)
            {
                return CalculateEndOfResourceText(text, index + _doubleColon.Length, multipleSelection);
            }

            return index;
        }

        /// <summary>
        /// Yields lazily; the caller passes indices already checked to lie inside the list.
        /// </summary>
        private static IEnumerable<T> GetRange<T>(IList<T> list, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                yield return list[i];
            }
        }

        /// <summary>
        /// Matches the exact flag value; None or any other combination gets an empty array, so no
        /// separator is ever found.
        /// </summary>
        internal static char[] GetMultipleSelectionSeparators(MultipleSelectionModes multipleSelection)
        {
            switch (multipleSelection)
            {
                case MultipleSelectionModes.Range | MultipleSelectionModes.List:
                    return _multipleSelectionSeparatorAll;
                case MultipleSelectionModes.List:
                    return _multipleSelectionSeparatorList;
                case MultipleSelectionModes.Range:
                    return _multipleSelectionSeparatorRange;
                default:
                    return new char[0];
            }
        }

        /// <summary>
        /// Parsed numbers are never negative, so neither -2 nor -2 + 1 can match a real resource
        /// number.
        /// </summary>
        private const int _minResourceNumber = -2;

        /// <summary>
        /// Splits a name into a prefix of at least one character and its trailing digits, e.g.
        /// "ai31" into "ai" and "31"; names without trailing digits never take part in a range.
        /// </summary>
        private static readonly Regex _resourceNumber =
            new Regex(@"^(?<start>.+?)(?<number>\d+)$", RegexOptions.Compiled);

        private static readonly char[] _multipleSelectionSeparatorAll = new char[] { ':', ',' };

        private static readonly char[] _multipleSelectionSeparatorList = new char[] { ',' };

        private static readonly char[] _multipleSelectionSeparatorRange = new char[] { ':' };

        /// <summary>
        /// A doubled colon is part of a name, not a range separator.
        /// </summary>
        private static readonly string _doubleColon = "::";
    }

#pragma warning restore CS0618
#pragma warning restore CS3030
#pragma warning restore CS0419
#pragma warning restore CS1591
}
