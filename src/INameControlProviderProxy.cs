/*
 * Declares a registry of name-control providers keyed by a string identifier. It also declares
 * operations that each take a control's instance data: browsing for or creating a resource name,
 * refreshing, reporting the chosen value, checking for changed resources, listing them and
 * fetching icons.
 */
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.Controls
{
    [System.CLSCompliant(false)]
    public interface INameControlProviderProxy
    {
        void RegisterProvider(string identifier, INameControlProvider provider);

        bool TryGetProvider(string identifier, out INameControlProvider provider);

        string Browse(InstanceDataDictionary instanceData);

        string CreateNew(InstanceDataDictionary instanceData);

        void Refresh(InstanceDataDictionary instanceData);

        void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource);

        bool HaveResourcesChanged(InstanceDataDictionary instanceData);

        /// <summary>
        /// Returns a Task, so callers await the resource list rather than block on it.
        /// </summary>
        Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData);

        NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize);

        NineGridData GetGlyphIcon(InstanceDataDictionary instanceData);
    }
}
