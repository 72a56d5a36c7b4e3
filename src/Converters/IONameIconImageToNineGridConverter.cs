using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using NationalInstruments.Core;

namespace NationalInstruments.Controls.Converters
{
    /// <summary>
    /// Converts an IONameControl's button icon to a RenderDataCollection
    /// </summary>
    public class IONameIconImageToNineGridConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var list = new List<NineGridData>();

            // The cast throws if the value is not an IONameControl.
            var ctrl = (IONameControl)value;
            var overriddenButtonIcon = ctrl.ButtonIcon;
            var defaultButtonIconCollection = IONameRenderProperties.GetButtonIcon(ctrl);
            var defaultNineGridData = defaultButtonIconCollection?.FirstOrDefault() as NineGridData;

            // Without both an override icon and a default first entry, the result is an empty
            // collection, so no icon is rendered rather than a partial one.
            if (overriddenButtonIcon != null && defaultNineGridData != null)
            {
                // Vector shapes take precedence; an image is used only when no vector source is
                // set.
                if (overriddenButtonIcon.VectorSource != null)
                {
                    // A copy of the default entry gets the override's paths, so the shared default
                    // keeps its own.
                    var iconData = (NineGridData)defaultNineGridData.Clone();
                    iconData.VectorSource.Paths = overriddenButtonIcon.VectorSource.Paths;
                    list.Add(iconData);
                }
                else if (overriddenButtonIcon.ImageSource != null)
                {
                    // Every default entry is cloned and the copy gets the image, so each returned
                    // item carries it and the shared defaults keep theirs.
                    foreach (NineGridData defaultEntry in defaultButtonIconCollection.DataSource)
                    {
                        var iconData = (NineGridData)defaultEntry.Clone();
                        iconData.ImageSource = overriddenButtonIcon.ImageSource;
                        list.Add(iconData);
                    }
                }
            }

            return new RenderDataCollection(list);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
