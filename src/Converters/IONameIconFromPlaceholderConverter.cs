#region Using Directives

using NationalInstruments.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
#endregion

namespace NationalInstruments.Controls.Converters
{
    /// <summary>
    /// Converts a tuple of a nine grid (the desired resized graphic) and a render data
    /// collection (the placeholder graphic) into a single NineGridData.
    /// </summary>
    public class IONameIconFromPlaceholderConverter : IMultiValueConverter
    {
        /// <summary>
        /// The icon to be used will be constructed via the following method:
        /// 1.  Default it to the placeholder value
        /// 2.  If the icon is vector-based, it will utilize the placeholders image source as
        ///     a base, and set it's paths to the icon's paths (to change the shape).
        /// 3.  Otherwise, if the icon is image based, it will simply override the icon image
        ///     source.
        /// </summary>
        /// <remarks>
        /// This method assumes the icon (NineGridData) typically doesn't contain an image
        /// source.  It will always utilize the icon vector path points.  An image source,
        /// if defined, may be used if the entire cloned placeholder is overridden.
        /// </remarks>
        /// <param name="icon">An object of type NineGridData.</param>
        /// <param name="placeholder">An object of type RenderDataCollection.</param>
        /// <param name="fallback">An object of type RenderDataCollection.</param>
        /// <returns>result</returns>
        public static IEnumerable<RenderData> Convert(NineGridData icon, RenderDataCollection placeholder, RenderDataCollection fallback = null)
        {
            // Only the first entry of the placeholder collection is used, and it must be a
            // NineGridData; any other type counts as a missing placeholder.
            var placeholderData = placeholder?.FirstOrDefault() as NineGridData;

            // Always fallback if missing binding(s).
            if (icon == null || placeholderData == null)
            {
                // An empty sequence rather than null, so the binding still receives a collection
                // when neither the icon nor a fallback is available.
                return fallback ?? Enumerable.Empty<RenderData>();
            }

            // The clone keeps the shared placeholder unchanged, so each converted icon can take
            // its own paths or image.
            var image = placeholderData.Clone() as NineGridData;
            if (icon.VectorSource != null)
            {
                // Only the shape changes; the cloned placeholder keeps its own pens and brushes,
                // so the icon adopts the placeholder's look.
                image.VectorSource.Paths = icon.VectorSource.Paths; // copy, re-using existing pens
            }
            else if (icon.ImageSource != null)
            {
                // Reached only for icons without vector data; an icon with both keeps the
                // placeholder's image source.
                image.ImageSource = icon.ImageSource;
            }

            return image.ToEnumerable();
        }

        /// <summary>
        /// Converts a tuple of a nine grid (the desired resized graphic) and a render data
        /// collection (the placeholder graphic) into a single NineGridData.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ElementAtOrDefault lets bindings supply fewer than three values; missing ones become
            // null and lead to the fallback.
            var icon = values.ElementAtOrDefault(0) as NineGridData;
            var placeholder = values.ElementAtOrDefault(1) as RenderDataCollection;
            var fallback = values.ElementAtOrDefault(2) as RenderDataCollection;
            var result = Convert(icon, placeholder, fallback);
            // Bindings expect a RenderDataCollection, so a fallback that already is one passes
            // through and other sequences are wrapped.
            return (result as RenderDataCollection) ?? new RenderDataCollection(result);
        }

        /// <summary>
        /// Converts a single property into many.
        /// Not used, only added to satisfy the interface.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way conversion only; a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
