// Stand-in for the platform's elements (NationalInstruments.Controls.Primitives); not part of the library.
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Core;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>
    /// An element that lays out render data along guidelines.
    /// </summary>
    public class GuidelinePanel : FrameworkElement
    {
        public IList<RenderData> RenderData { get; set; }
    }

    /// <summary>
    /// An element showing text drawn by the renderer.
    /// </summary>
    public class RenderedTextElement : FrameworkElement
    {
    }
}
