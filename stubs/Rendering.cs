// Stand-in for the platform's fast-template renderer (NationalInstruments.Core), which is not
// rebuilt: it stores the render settings and measures the elements, and draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.Core
{
    public static class CommonRenderProperties
    {
        public static readonly DependencyProperty BackgroundImageProperty = DependencyProperty.RegisterAttached(
            "BackgroundImage", typeof(RenderDataCollection), typeof(CommonRenderProperties), new PropertyMetadata(null));

        public static readonly DependencyProperty ShouldRenderFastTemplateProperty = DependencyProperty.RegisterAttached(
            "ShouldRenderFastTemplate", typeof(bool), typeof(CommonRenderProperties), new PropertyMetadata(false));

        public static RenderDataCollection GetBackgroundImage(DependencyObject element) =>
            (RenderDataCollection)element.GetValue(BackgroundImageProperty);

        public static bool ShouldRenderFastTemplate(DependencyObject element) =>
            (bool)element.GetValue(ShouldRenderFastTemplateProperty);
    }

    public static class ViewAppearance
    {
        public static readonly DependencyProperty RenderIndicatorProperty = DependencyProperty.RegisterAttached(
            "RenderIndicator", typeof(bool), typeof(ViewAppearance), new PropertyMetadata(false));

        public static bool GetRenderIndicator(DependencyObject element) => (bool)element.GetValue(RenderIndicatorProperty);
    }

    /// <summary>
    /// Positions of guidelines, attached to an element for each direction.
    /// </summary>
    public class GuidelineCollection : Collection<double>
    {
        public static readonly DependencyProperty HorizontalGuidelinesProperty = DependencyProperty.RegisterAttached(
            "HorizontalGuidelines", typeof(GuidelineCollection), typeof(GuidelineCollection), new PropertyMetadata(null));

        public static readonly DependencyProperty VerticalGuidelinesProperty = DependencyProperty.RegisterAttached(
            "VerticalGuidelines", typeof(GuidelineCollection), typeof(GuidelineCollection), new PropertyMetadata(null));

        public static GuidelineCollection GetHorizontalGuidelines(DependencyObject element) =>
            (GuidelineCollection)element.GetValue(HorizontalGuidelinesProperty);

        public static GuidelineCollection GetVerticalGuidelines(DependencyObject element) =>
            (GuidelineCollection)element.GetValue(VerticalGuidelinesProperty);
    }

    public struct SMSize
    {
        public SMSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }

        public static explicit operator SMSize(Size size) => new SMSize(size.Width, size.Height);
    }

    public sealed class GuidelineLayout
    {
        private readonly List<UIElement> _elements;
        private readonly SMSize _size;

        private GuidelineLayout(IEnumerable<UIElement> elements, SMSize size)
        {
            _elements = elements.ToList();
            _size = size;
        }

        public static GuidelineLayout BeginLayout(
            IEnumerable<RenderData> renderData,
            IEnumerable<UIElement> elements,
            GuidelineCollection horizontalGuidelines,
            GuidelineCollection verticalGuidelines,
            SMSize size)
        {
            return new GuidelineLayout(elements, size);
        }

        /// <summary>
        /// Measures each element in the whole size and returns the largest size wanted.
        /// </summary>
        public Size MeasureAll()
        {
            var available = new Size(_size.Width, _size.Height);
            var width = 0.0;
            var height = 0.0;
            foreach (var element in _elements)
            {
                element.Measure(available);
                width = System.Math.Max(width, element.DesiredSize.Width);
                height = System.Math.Max(height, element.DesiredSize.Height);
            }

            return new Size(width, height);
        }

        /// <summary>
        /// The renderer is not rebuilt; nothing is drawn.
        /// </summary>
        public void RenderAll(Visual visual, DrawingContext drawingContext)
        {
        }
    }
}
