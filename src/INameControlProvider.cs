/*
 * Declares the calls a caller's provider answers. NameControlProviderProxy forwards each call to
 * the provider whose identifier equals the instance data's ProviderIdentifier, passing its own
 * target along. It returns the provider's answers unchanged.
 */
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Serves the resources for the instance data that names it; the caller implements it.
    /// </summary>
    public interface INameControlProvider
    {
        string Browse(InstanceDataDictionary instanceData, INameControlTarget target);

        string CreateNew(InstanceDataDictionary instanceData, INameControlTarget target);

        void Refresh(InstanceDataDictionary instanceData, INameControlTarget target);

        /// <summary>
        /// selectedResource arrives exactly as the proxy's caller passed it.
        /// </summary>
        void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource, INameControlTarget target);

        /// <summary>
        /// When no provider matches, the proxy answers false without calling any provider.
        /// </summary>
        bool HaveResourcesChanged(InstanceDataDictionary instanceData, INameControlTarget target);

        /// <summary>
        /// When no provider matches, the proxy returns an empty sequence instead of calling this.
        /// </summary>
        Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData, INameControlTarget target);

        NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize, INameControlTarget target);

        NineGridData GetGlyphIcon(InstanceDataDictionary instanceData, INameControlTarget target);
    }
}
