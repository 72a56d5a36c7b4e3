using System.Windows;
using NationalInstruments.ExecutionFramework;

#pragma warning disable CS0618
#pragma warning disable CS3030
#pragma warning disable CS0419

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Provides attached properties for runtime to use to grab name control metadata.
    /// </summary>
    public static class NameControlProviderRuntimeHelper
    {
		/// <summary>
		/// The NameProviderProxy attached dependency property.
		/// </summary>
		/// <seealso cref="GetNameProviderProxy(UIElement)"/>
		/// <seealso cref="SetNameProviderProxy(UIElement, INameControlProviderProxy)"/>
		public static readonly DependencyProperty NameProviderProxyProperty =
			DependencyProperty.RegisterAttached(
			"NameProviderProxy",
			typeof(INameControlProviderProxy),
			typeof(NameControlProviderRuntimeHelper),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Attached property accessor.
		/// </summary>
		/// <param name="element">The <see cref="UIElement"/> to retrieve the value from.</param>
		/// <returns>The attached property value.</returns>
		/// <seealso cref="NameProviderProxyProperty"/>
		public static INameControlProviderProxy GetNameProviderProxy(UIElement element)
		{
			// Throws if the element is null or the stored value is not an
			// INameControlProviderProxy.
			return (INameControlProviderProxy) element.GetValue(NameProviderProxyProperty);
		}
		
		/// <summary>
		/// Attached property mutator.
		/// </summary>
		/// <param name="element">The <see cref="UIElement"/> to set the value on.</param>
		/// <param name="value">The value to set.</param>
		/// <seealso cref="NameProviderProxyProperty"/>
		public static void SetNameProviderProxy(UIElement element, INameControlProviderProxy value)
		{
			element.SetValue(NameProviderProxyProperty, value);
		}
    }
    #pragma warning restore CS0618
	#pragma warning restore CS3030
	#pragma warning restore CS0419
}
