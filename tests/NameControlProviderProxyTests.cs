/*
 * Checks that NameControlProviderProxy routes every call by the instance data's
 * ProviderIdentifier. The call goes to the provider registered, or exported by the composition
 * host, under that identifier, along with the proxy's target. The provider's answers come back
 * unchanged. When no identifier matches, or the identifier or data is null, the proxy gives null,
 * false or an empty result and calls no provider. Exports are created only on first lookup and
 * then reused. A provider registered under an identifier is chosen over an export of the same
 * name, whose factory then never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using Xunit;

namespace NameControls.Tests
{
    public class NameControlProviderProxyTests
    {
        /// <summary>
        /// Has no members; it only needs to be non-null so the recorded "True" shows the proxy
        /// passed its constructor's target through.
        /// </summary>
        private sealed class Target : INameControlTarget
        {
        }

        /// <summary>
        /// Identifier is what the proxy compares with ProviderIdentifier when it looks through the
        /// host's exports.
        /// </summary>
        private sealed class Metadata : INameControlProviderMetadata
        {
            public string Identifier { get; set; }
        }

        /// <summary>
        /// The caller's provider: records each call and answers with its own data.
        /// </summary>
        private sealed class RecordingProvider : INameControlProvider
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Each answer is a fixed instance, so the tests can use Assert.Same to show the proxy
            /// returns the provider's own objects.
            /// </summary>
            public readonly IONameControlResource[] Resources = { new IONameControlResource("ai0") };
            public readonly NineGridData Icon = new NineGridData();
            public readonly NineGridData Glyph = new NineGridData();

            /// <summary>
            /// Each entry reads "call:identifier:target-is-set", e.g. "Refresh:daq:True". The
            /// returned text lets the string methods show which call answered.
            /// </summary>
            private string Record(string call, InstanceDataDictionary instanceData, INameControlTarget target)
            {
                Calls.Add($"{call}:{instanceData.ProviderIdentifier}:{target != null}");
                return call + " result";
            }

            public string Browse(InstanceDataDictionary instanceData, INameControlTarget target) => Record("Browse", instanceData, target);

            public string CreateNew(InstanceDataDictionary instanceData, INameControlTarget target) => Record("CreateNew", instanceData, target);

            public void Refresh(InstanceDataDictionary instanceData, INameControlTarget target) => Record("Refresh", instanceData, target);

            public void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource, INameControlTarget target) =>
                Record("ValueUpdated " + selectedResource, instanceData, target);

            /// <summary>
            /// Record never returns null, so this is always true, showing the proxy passes the
            /// provider's bool through.
            /// </summary>
            public bool HaveResourcesChanged(InstanceDataDictionary instanceData, INameControlTarget target) =>
                Record("HaveResourcesChanged", instanceData, target) != null;

            public Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData, INameControlTarget target)
            {
                Record("GetResourcesAsync", instanceData, target);
                return Task.FromResult<IEnumerable<IONameControlResource>>(Resources);
            }

            public NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize, INameControlTarget target)
            {
                Record("GetIcon " + selectedResource, instanceData, target);
                return Icon;
            }

            public NineGridData GetGlyphIcon(InstanceDataDictionary instanceData, INameControlTarget target)
            {
                Record("GetGlyphIcon", instanceData, target);
                return Glyph;
            }
        }

        /// <summary>
        /// The caller's composition host, counting the providers its exports create.
        /// </summary>
        private sealed class Host : ICompositionHost
        {
            /// <summary>
            /// Counts how many times an export's factory has run; it stays 0 until the proxy asks
            /// one of the exports for its value.
            /// </summary>
            public int Created;
            private readonly List<Lazy<INameControlProvider, INameControlProviderMetadata>> _exports =
                new List<Lazy<INameControlProvider, INameControlProviderMetadata>>();

            /// <summary>
            /// The factory runs only when the Lazy's Value is first read. A Lazy runs its factory
            /// at most once, so Created counts distinct creations, not lookups.
            /// </summary>
            public void Export(string identifier, INameControlProvider provider) =>
                _exports.Add(new Lazy<INameControlProvider, INameControlProviderMetadata>(
                    () => { Created++; return provider; }, new Metadata { Identifier = identifier }));

            /// <summary>
            /// The Cast succeeds only when the proxy asks for INameControlProvider with
            /// INameControlProviderMetadata, the only kind of export stored here.
            /// </summary>
            public IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>() =>
                _exports.Cast<Lazy<T, TMetadata>>();
        }

        private static InstanceDataDictionary For(string identifier) => new InstanceDataDictionary { ProviderIdentifier = identifier };

        [Fact]
        public async Task RegisteredProviderReceivesEachCallAndItsAnswersComeBack()
        {
            var provider = new RecordingProvider();
            var proxy = new NameControlProviderProxy(new Target(), null);
            proxy.RegisterProvider("daq", provider);
            var data = For("daq");

            Assert.Equal("Browse result", proxy.Browse(data));
            Assert.Equal("CreateNew result", proxy.CreateNew(data));
            proxy.Refresh(data);
            proxy.ValueUpdated(data, "ai0");
            Assert.True(proxy.HaveResourcesChanged(data));
            Assert.Same(provider.Resources, await proxy.GetResourcesAsync(data));
            Assert.Same(provider.Icon, proxy.GetIcon(data, "ai0", NameControlIconSize.Small));
            Assert.Same(provider.Glyph, proxy.GetGlyphIcon(data));

            // The calls must arrive in the order made, each with identifier "daq" and a target
            // present.
            Assert.Equal(
                new[] { "Browse", "CreateNew", "Refresh", "ValueUpdated ai0", "HaveResourcesChanged", "GetResourcesAsync", "GetIcon ai0", "GetGlyphIcon" }
                    .Select(call => call + ":daq:True"),
                provider.Calls);
        }

        [Fact]
        public async Task UnknownOrMissingIdentifierGivesNoAnswer()
        {
            var provider = new RecordingProvider();
            var proxy = new NameControlProviderProxy(new Target(), null);
            proxy.RegisterProvider("daq", provider);

            // Covers an identifier with no provider, a null identifier and a null dictionary; the
            // check after the loop proves none of them reached the provider.
            foreach (var data in new[] { For("other"), For(null), null })
            {
                Assert.Null(proxy.Browse(data));
                Assert.Null(proxy.CreateNew(data));
                proxy.Refresh(data);
                proxy.ValueUpdated(data, "ai0");
                Assert.False(proxy.HaveResourcesChanged(data));
                Assert.Empty(await proxy.GetResourcesAsync(data));
                Assert.Null(proxy.GetIcon(data, "ai0", NameControlIconSize.Small));
                Assert.Null(proxy.GetGlyphIcon(data));
            }

            Assert.Empty(provider.Calls);
        }

        [Fact]
        public void ExportIsCreatedWhenFirstAskedForAndRegisteredProviderWins()
        {
            var exported = new RecordingProvider();
            var registered = new RecordingProvider();
            var host = new Host();
            host.Export("daq", exported);
            host.Export("scope", new RecordingProvider());
            var proxy = new NameControlProviderProxy(new Target(), host);
            proxy.RegisterProvider("scope", registered);
            // Neither constructing the proxy nor registering a provider runs any export factory.
            Assert.Equal(0, host.Created);

            Assert.True(proxy.TryGetProvider("daq", out var first));
            Assert.True(proxy.TryGetProvider("daq", out var second));
            Assert.Same(exported, first);
            Assert.Same(first, second);
            // Two lookups but one creation: the proxy keeps the provider it got from the export.
            Assert.Equal(1, host.Created);

            Assert.True(proxy.TryGetProvider("scope", out var scope));
            Assert.Same(registered, scope);
            // The registered provider answers for "scope", and the "scope" export's factory never
            // runs, so Created stays 1.
            Assert.Equal(1, host.Created);
            Assert.False(proxy.TryGetProvider("none", out _));
        }

        [Fact]
        public void RegisterProviderRefusesEmptyIdentifierAndNullProvider()
        {
            var proxy = new NameControlProviderProxy(new Target(), null);

            Assert.Throws<ArgumentException>(() => proxy.RegisterProvider("", new RecordingProvider()));
            Assert.Throws<ArgumentNullException>(() => proxy.RegisterProvider("daq", null));
            // Both refused registrations leave nothing behind under "daq".
            Assert.False(proxy.TryGetProvider("daq", out _));
        }
    }
}
