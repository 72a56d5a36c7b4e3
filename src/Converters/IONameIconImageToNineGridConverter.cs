#nullable disable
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
            var defaultNineGridData = defaultButtonIconCollection?.First() as NineGridData;

            // Without both an override icon and a default first entry, the result is an empty
            // collection, so no icon is rendered rather than a partial one.
            if (overriddenButtonIcon != null && defaultNineGridData != null)
            {
                // Vector shapes take precedence; an image is used only when no vector source is
                // set.
                if (overriddenButtonIcon.VectorSource != null)
                {
                    // This writes into the default entry itself, so the override's paths replace
                    // the shared default's paths, not a copy.
                    defaultNineGridData.VectorSource!.Paths = overriddenButtonIcon.VectorSource!.Paths;
                    list.Add(defaultNineGridData);
                }
                else if (overriddenButtonIcon.ImageSource != null)
                {
                    // Every default entry gets the image and is cloned after assignment, so each
                    // returned item carries it.
                    foreach (NineGridData ngc in defaultButtonIconCollection!.DataSource)
                    {
                        ngc.ImageSource = overriddenButtonIcon.ImageSource;
                        list.Add((NineGridData)ngc.Clone());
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
