/*
 * Builds a provider offering six IO names for device Dev1 and registers it with a proxy under
 * "Dev1". It then fetches the names through the proxy by that identifier and prints them. Next it
 * parses a selection string (the first argument, or "ai0:2,ao1") into resources, using range and
 * list syntax. Finally it writes those resources back as selection text. It exits with 1 when the
 * selection names anything the device lacks, and with 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;

namespace Example
{
    /// <summary>
    /// The caller's provider: a few IO names of one device.
    /// </summary>
    internal sealed class DeviceProvider : INameControlProvider
    {
        /// <summary>
        /// Filled once in the constructor and handed out unchanged on every GetResourcesAsync call.
        /// </summary>
        private readonly List<IONameControlResource> _resources = new List<IONameControlResource>();

        public DeviceProvider(string device)
        {
            foreach (var name in new[] { "ai0", "ai1", "ai2", "ai3", "ao0", "ao1" })
            {
                // The constructor argument becomes the resource's Text, and Value carries the
                // device prefix; for example, "ai3" gets Value "Dev1/ai3", category "Analog Input"
                // and is the one disabled entry.
                _resources.Add(new IONameControlResource(name)
                {
                    Value = device + "/" + name,
                    Category = name.StartsWith("ai") ? "Analog Input" : "Analog Output",
                    Enabled = name != "ai3",
                });
            }
        }

        /// <summary>
        /// Task.FromResult returns an already completed task, so the .Result read in Main returns
        /// at once.
        /// </summary>
        public Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData, INameControlTarget target) =>
            Task.FromResult<IEnumerable<IONameControlResource>>(_resources);

        /// <summary>
        /// Returns null, as do CreateNew and both icon methods: this provider offers no browsing,
        /// creation or icons.
        /// </summary>
        public string Browse(InstanceDataDictionary instanceData, INameControlTarget target) => null;

        public string CreateNew(InstanceDataDictionary instanceData, INameControlTarget target) => null;

        public void Refresh(InstanceDataDictionary instanceData, INameControlTarget target)
        {
        }

        public void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource, INameControlTarget target)
        {
        }

        /// <summary>
        /// Always false, because the list is fixed at construction.
        /// </summary>
        public bool HaveResourcesChanged(InstanceDataDictionary instanceData, INameControlTarget target) => false;

        public NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize, INameControlTarget target) => null;

        public NineGridData GetGlyphIcon(InstanceDataDictionary instanceData, INameControlTarget target) => null;
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The default "ai0:2" is the range ai0 to ai2, and the comma adds ao1.
            var selection = args.FirstOrDefault() ?? "ai0:2,ao1";
            const MultipleSelectionModes mode = MultipleSelectionModes.Range | MultipleSelectionModes.List;

            // No composition host is given, so only the provider registered on the next line can
            // be found.
            var proxy = new NameControlProviderProxy(null, null);
            proxy.RegisterProvider("Dev1", new DeviceProvider("Dev1"));
            // ProviderIdentifier picks the provider registered as "Dev1"; any other identifier
            // gives an empty resource list.
            var instanceData = new InstanceDataDictionary { ProviderIdentifier = "Dev1" };
            var resources = proxy.GetResourcesAsync(instanceData).Result.ToList();

            Console.WriteLine("Resources of Dev1:");
            foreach (var resource in resources)
            {
                // Text is padded to 5 characters and Value to 10, e.g. "  ai3   Dev1/ai3   Analog
                // Input (disabled)".
                Console.WriteLine($"  {resource.Text,-5} {resource.Value,-10} {resource.Category}{(resource.Enabled ? "" : " (disabled)")}");
            }

            // Passing false disallows undefined names, so a name the device lacks comes back as a
            // null entry instead of a new resource.
            var items = NameControlMultipleResourceHelper.ConvertSelectionStringToItems(selection, resources, false, mode);
            // Both checks are needed: some unmatched selections give an empty list, others keep
            // their position as a null entry.
            if (items.Count == 0 || items.Contains(null))
            {
                Console.WriteLine($"\"{selection}\" names a resource that Dev1 does not have.");
                return 1;
            }

            Console.WriteLine($"\"{selection}\" selects: {string.Join(", ", items.Select(r => r.Value))}");
            Console.WriteLine($"Back to text: {NameControlMultipleResourceHelper.ConvertItemsToSelectionString(items.ToList(), mode)}");
            return 0;
        }
    }
}
