using System.Windows;
using NationalInstruments.Core;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Provides attached properties holding the render data that the fast template draws for an
    /// <see cref="IONameControl"/>.
    /// </summary>
    public static class IONameRenderProperties
    {
        /// <summary>
        /// The ButtonIcon attached dependency property: the button icon.
        /// </summary>
        public static readonly DependencyProperty ButtonIconProperty =
            DependencyProperty.RegisterAttached("ButtonIcon", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetButtonIcon(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(ButtonIconProperty);
        }

        /// <summary>
        /// The GlyphIconPlaceholderImage attached dependency property: the placeholder that a glyph icon takes its look from.
        /// </summary>
        public static readonly DependencyProperty GlyphIconPlaceholderImageProperty =
            DependencyProperty.RegisterAttached("GlyphIconPlaceholderImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetGlyphIconPlaceholderImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(GlyphIconPlaceholderImageProperty);
        }

        /// <summary>
        /// The DefaultGlyphImage attached dependency property: the glyph shown when there is no glyph icon.
        /// </summary>
        public static readonly DependencyProperty DefaultGlyphImageProperty =
            DependencyProperty.RegisterAttached("DefaultGlyphImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetDefaultGlyphImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(DefaultGlyphImageProperty);
        }

        /// <summary>
        /// The TextBoxBackgroundImage attached dependency property: the text box background.
        /// </summary>
        public static readonly DependencyProperty TextBoxBackgroundImageProperty =
            DependencyProperty.RegisterAttached("TextBoxBackgroundImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetTextBoxBackgroundImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(TextBoxBackgroundImageProperty);
        }

        /// <summary>
        /// The LabelPlaceholderImage attached dependency property: the label placeholder.
        /// </summary>
        public static readonly DependencyProperty LabelPlaceholderImageProperty =
            DependencyProperty.RegisterAttached("LabelPlaceholderImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetLabelPlaceholderImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(LabelPlaceholderImageProperty);
        }

        /// <summary>
        /// The DropDownButtonBackgroundImage attached dependency property: the drop-down button background.
        /// </summary>
        public static readonly DependencyProperty DropDownButtonBackgroundImageProperty =
            DependencyProperty.RegisterAttached("DropDownButtonBackgroundImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetDropDownButtonBackgroundImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(DropDownButtonBackgroundImageProperty);
        }

        /// <summary>
        /// The RefreshButtonBackgroundImage attached dependency property: the refresh button background.
        /// </summary>
        public static readonly DependencyProperty RefreshButtonBackgroundImageProperty =
            DependencyProperty.RegisterAttached("RefreshButtonBackgroundImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetRefreshButtonBackgroundImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(RefreshButtonBackgroundImageProperty);
        }

        /// <summary>
        /// The RefreshButtonImage attached dependency property: the refresh button image.
        /// </summary>
        public static readonly DependencyProperty RefreshButtonImageProperty =
            DependencyProperty.RegisterAttached("RefreshButtonImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetRefreshButtonImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(RefreshButtonImageProperty);
        }

        /// <summary>
        /// The AddNewButtonBackgroundImage attached dependency property: the create new button background.
        /// </summary>
        public static readonly DependencyProperty AddNewButtonBackgroundImageProperty =
            DependencyProperty.RegisterAttached("AddNewButtonBackgroundImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetAddNewButtonBackgroundImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(AddNewButtonBackgroundImageProperty);
        }

        /// <summary>
        /// The AddNewButtonImage attached dependency property: the create new button image.
        /// </summary>
        public static readonly DependencyProperty AddNewButtonImageProperty =
            DependencyProperty.RegisterAttached("AddNewButtonImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetAddNewButtonImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(AddNewButtonImageProperty);
        }

        /// <summary>
        /// The BrowseButtonBackgroundImage attached dependency property: the browse button background.
        /// </summary>
        public static readonly DependencyProperty BrowseButtonBackgroundImageProperty =
            DependencyProperty.RegisterAttached("BrowseButtonBackgroundImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetBrowseButtonBackgroundImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(BrowseButtonBackgroundImageProperty);
        }

        /// <summary>
        /// The BrowseButtonImage attached dependency property: the browse button image.
        /// </summary>
        public static readonly DependencyProperty BrowseButtonImageProperty =
            DependencyProperty.RegisterAttached("BrowseButtonImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetBrowseButtonImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(BrowseButtonImageProperty);
        }

        /// <summary>
        /// The ErrorIconImage attached dependency property: the error icon.
        /// </summary>
        public static readonly DependencyProperty ErrorIconImageProperty =
            DependencyProperty.RegisterAttached("ErrorIconImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetErrorIconImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(ErrorIconImageProperty);
        }

        /// <summary>
        /// The WarningIconImage attached dependency property: the warning icon.
        /// </summary>
        public static readonly DependencyProperty WarningIconImageProperty =
            DependencyProperty.RegisterAttached("WarningIconImage", typeof(RenderDataCollection), typeof(IONameRenderProperties), new PropertyMetadata(null));

        /// <summary>
        /// Attached property accessor.
        /// </summary>
        public static RenderDataCollection GetWarningIconImage(DependencyObject element)
        {
            return (RenderDataCollection)element.GetValue(WarningIconImageProperty);
        }
    }
}
