/*
 * Checks both directions of conversion between selection text and resources. Going to text,
 * consecutive trailing numbers collapse into a "first:last" range and the rest are joined by
 * commas. Going to items, a range expands over the resource list's own order, and unknown names
 * become null or, if allowed, new resources. The bound helpers find where one resource's text
 * starts and ends. The selection mode decides which of these separators count at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls;
using Xunit;

namespace NameControls.Tests
{
    public class NameControlMultipleResourceHelperTests
    {
        private const MultipleSelectionModes RangeAndList = MultipleSelectionModes.Range | MultipleSelectionModes.List;

        /// <summary>
        /// Only the name is given, so each resource's Text is that name.
        /// </summary>
        private static List<IONameControlResource> Resources(params string[] names) =>
            names.Select(name => new IONameControlResource(name)).ToList();

        private static string[] Texts(IEnumerable<IONameControlResource> resources) =>
            resources.Select(r => r?.Text).ToArray();

        [Fact]
        public void ItemsToText_CollapsesConsecutiveNumbersIntoARange()
        {
            var resources = Resources("ai0", "ai1", "ai2", "ao5");

            Assert.Equal("ai0:2,ao5", NameControlMultipleResourceHelper.ConvertItemsToSelectionString(resources, RangeAndList));

            // With Values set, the overload taking true writes Values, and only the range start
            // keeps the prefix: "Dev1/ai0:2".
            resources.ForEach(r => r.Value = "Dev1/" + r.Text);
            Assert.Equal("Dev1/ai0:2,Dev1/ao5", NameControlMultipleResourceHelper.ConvertItemsToSelectionString(resources, true, RangeAndList));
        }

        [Fact]
        public void ItemsToText_NameWithoutNumberClosesTheRunFirst()
        {
            // "port" has no trailing number, so the run ai0, ai1 ends before it. ai2 starts a new
            // run, and ai4 does not follow ai2, so each stands alone.
            var names = new List<string> { "ai0", "ai1", "port", "ai2", "ai4" };

            Assert.Equal("ai0:1,port,ai2,ai4", NameControlMultipleResourceHelper.ConvertItemsToSelectionString(names, RangeAndList));
        }

        [Fact]
        public void ItemsToText_ListNeededWithoutListModeThrows()
        {
            var names = new List<string> { "ai0", "ai1", "ao5" };

            Assert.Equal("ai0:1", NameControlMultipleResourceHelper.ConvertItemsToSelectionString(names.Take(2).ToList(), MultipleSelectionModes.Range));
            // Two consecutive names fit in one range. A third that breaks the run needs a comma,
            // which Range mode alone cannot write, so it throws.
            Assert.Throws<ArgumentException>(() => NameControlMultipleResourceHelper.ConvertItemsToSelectionString(names, MultipleSelectionModes.Range));
        }

        [Fact]
        public void TextToItems_RangeExpandsInListOrder()
        {
            // The list is deliberately unsorted. "ai2:3" takes everything from ai2 to ai3 in list
            // order, which sweeps in ai1, and "ai0:ai1" likewise yields ai0, ai2, ai1.
            var resources = Resources("ai0", "ai2", "ai1", "ai3", "ao5");

            var bareEnd = NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ai2:3,ao5", resources, false, RangeAndList);
            Assert.Equal(new[] { "ai2", "ai1", "ai3", "ao5" }, Texts(bareEnd));

            var namedEnd = NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ai0:ai1", resources, false, RangeAndList);
            Assert.Equal(new[] { "ai0", "ai2", "ai1" }, Texts(namedEnd));
        }

        [Fact]
        public void TextToItems_UnknownNameIsNullUnlessUndefinedNamesAreAllowed()
        {
            var resources = Resources("ai0", "ao5");

            // The unknown name keeps its place as a null entry between the matches.
            var strict = NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ao5,xx,ai0", resources, false, RangeAndList);
            Assert.Equal(new[] { "ao5", null, "ai0" }, Texts(strict));

            // A known name returns the very resource from the list, while an unknown one becomes a
            // new resource whose Value is the typed text.
            var lenient = NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ao5,xx", resources, true, MultipleSelectionModes.List);
            Assert.Same(resources[1], lenient[0]);
            Assert.Equal("xx", lenient[1].Value);
        }

        [Fact]
        public void TextToItems_BackwardsRangeGivesANullEntry()
        {
            var resources = Resources("ai0", "ai1", "ai2");

            // ai0 comes before ai2 in the list, so the range runs backwards. It yields a single
            // null entry even though undefined names are allowed.
            var items = NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ai2:0", resources, true, RangeAndList);

            Assert.Equal(new string[] { null }, Texts(items));
        }

        [Fact]
        public void TextToItems_SingleSelectionMatchesByText()
        {
            // With None mode the whole string is one name, matched against Text only.
            var resources = Resources("Dev1/ai0", "Dev1/ai1");
            resources[1].Value = "ai1";

            Assert.Same(resources[1], NameControlMultipleResourceHelper.ConvertSelectionStringToItems("Dev1/ai1", resources, false, MultipleSelectionModes.None).Single());
            // "ai1" equals resources[1].Value but no Text, so nothing matches.
            Assert.Empty(NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ai1", resources, false, MultipleSelectionModes.None));
            // The comma is not a separator in None mode, so the whole "ai0,ai1" becomes the Text
            // of one new resource.
            Assert.Equal("ai0,ai1", NameControlMultipleResourceHelper.ConvertSelectionStringToItems("ai0,ai1", resources, true, MultipleSelectionModes.None).Single().Text);
        }

        [Fact]
        public void ResourceTextBounds_FollowTheSeparatorsOfTheMode()
        {
            // Indices: the comma sits at 3, the colons at 8, 9 and 13. From 8 the resource starts
            // at 4, just after the comma; with None mode there are no separators, so it starts at
            // 0. From 0 the end is 3. From 4 the end is 13: the doubled "::" stays inside the
            // name, and the single colon before 7 is the range separator. In List mode only, no
            // comma follows 4, so the result is -1.
            const string text = "ai0,Dev1::ai5:7";

            Assert.Equal(4, NameControlMultipleResourceHelper.CalculateBeginningOfResourceText(text, 8, RangeAndList));
            Assert.Equal(0, NameControlMultipleResourceHelper.CalculateBeginningOfResourceText(text, 8, MultipleSelectionModes.None));
            Assert.Equal(3, NameControlMultipleResourceHelper.CalculateEndOfResourceText(text, 0, RangeAndList));
            Assert.Equal(13, NameControlMultipleResourceHelper.CalculateEndOfResourceText(text, 4, RangeAndList));
            Assert.Equal(-1, NameControlMultipleResourceHelper.CalculateEndOfResourceText(text, 4, MultipleSelectionModes.List));
        }
    }
}
