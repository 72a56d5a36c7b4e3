using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Controls.Internal;

#pragma warning disable CS0618
#pragma warning disable CS3030

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Provides methods for communicating with name control providers.
    /// </summary>
    /// <noncreatable/>
    /// <nonextensible/>
    /// <doNotInherit moduleReference="FrontPanel"/>
    [CLSCompliant(false)]
    public sealed class NameControlProviderProxy : INameControlProviderProxy
    {
        /// <summary>
        /// Providers resolved once are cached here, so later lookups skip the composition exports.
        /// </summary>
        private readonly INameControlTarget _target;
        private readonly IDictionary<string, INameControlProvider> _providers =
            new Dictionary<string, INameControlProvider>();
        private readonly IList<Lazy<INameControlProvider, INameControlProviderMetadata>> _lazyProviders =
            new List<Lazy<INameControlProvider, INameControlProviderMetadata>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NameControlProviderProxy"/> class.
        /// </summary>
        /// <param name="target">The object which should be interpreted by <see cref="INameControlProvider"/>.</param>
        /// <param name="host">The <see cref="ICompositionHost" /> that contains the <see cref="INameControlProvider"/>s.</param>
        public NameControlProviderProxy(INameControlTarget target, ICompositionHost host)
        {
            _target = target;

            if (host != null)
            {
                // Exports stay lazy; a provider is created only when its identifier is first
                // requested.
                _lazyProviders.AddRange(host.GetExports<INameControlProvider, INameControlProviderMetadata>());
            }
        }

        /// <inheritdoc />
        public string Browse(InstanceDataDictionary instanceData)
        {
            // Each request is routed by the identifier in the instance data; without a matching
            // provider the calls return null, false or an empty result.
            if (TryGetProvider(instanceData, out var provider))
            {
                return provider.Browse(instanceData, _target);
            }

            return null;
        }

        /// <inheritdoc />
        public string CreateNew(InstanceDataDictionary instanceData)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                return provider.CreateNew(instanceData, _target);
            }

            return null;
        }

        /// <inheritdoc />
        public void Refresh(InstanceDataDictionary instanceData)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                provider.Refresh(instanceData, _target);
            }
        }

        /// <inheritdoc />
        public void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                provider.ValueUpdated(instanceData, selectedResource, _target);
            }
        }

        /// <inheritdoc />
        public bool HaveResourcesChanged(InstanceDataDictionary instanceData)
        {
            return
                TryGetProvider(instanceData, out var provider) &&
                provider.HaveResourcesChanged(instanceData, _target);
        }

        /// <inheritdoc />
        public Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                return provider.GetResourcesAsync(instanceData, _target);
            }

            return Task.FromResult(Enumerable.Empty<IONameControlResource>());
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        public Core.NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                return provider.GetIcon(instanceData, selectedResource, iconSize, _target);
            }

            return null;
        }

        /// <inheritdoc />
        public Core.NineGridData GetGlyphIcon(InstanceDataDictionary instanceData)
        {
            if (TryGetProvider(instanceData, out var provider))
            {
                return provider.GetGlyphIcon(instanceData, _target);
            }

            return null;
        }

        /// <summary>
        /// Registers the specified <see cref="INameControlProvider"/> interface
        /// with the specified identifier.
        /// </summary>
        /// <param name="identifier">
        /// A unique identifier which indentifies the specified provider.
        /// </param>
        /// <param name="provider">
        /// The <see cref="INameControlProvider"/> interface to register.
        /// </param>
        public void RegisterProvider(string identifier, INameControlProvider provider)
        {
            Verifier.VerifyArgumentIsNotNullOrEmpty(identifier, nameof(identifier));
            Verifier.VerifyArgumentIsNotNull(provider, nameof(provider));

            // A later registration with the same identifier replaces the earlier one.
            _providers[identifier] = provider;
        }

        /// <summary>
        /// Attempts to retrieve the <see cref="INameControlProvider"/> with the specified identifier.
        /// </summary>
        /// <param name="identifier">
        /// A unique identifier which indentifies the specified provider.
        /// </param>
        /// <param name="provider">
        /// When this method returns, contains the <see cref="INameControlProvider"/> with the specified identifier,
        /// if it is available; otherwise null.
        /// </param>
        /// <returns>
        /// true if a provider could be found with the specified identifier; otherwise, false.
        /// </returns>
        public bool TryGetProvider(string identifier, out INameControlProvider provider)
        {
            provider = null;

            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            // Registered or cached providers win over composition exports with the same
            // identifier.
            if (_providers.TryGetValue(identifier, out provider))
            {
                return true;
            }

            // With several exports sharing an identifier, the first one found is used.
            var index = _lazyProviders.FindIndex(p => p.Metadata.Identifier == identifier);
            if (index == -1)
            {
                return false;
            }

            // Reading Value creates the provider; it is cached so the same instance is used
            // afterwards.
            provider = _lazyProviders[index].Value;
            _providers[identifier] = provider;

            return true;
        }

        private bool TryGetProvider(InstanceDataDictionary dictionary, out INameControlProvider provider)
        {
            return TryGetProvider(dictionary?.ProviderIdentifier, out provider);
        }
    }
#pragma warning restore CS0618
#pragma warning restore CS3030
}
