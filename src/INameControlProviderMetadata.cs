namespace NationalInstruments.Controls
{
    /// <summary>
    /// The metadata of an exported <see cref="INameControlProvider"/>.
    /// </summary>
    public interface INameControlProviderMetadata
    {
        /// <summary>
        /// Matched against the provider identifier of the instance data.
        /// </summary>
        string Identifier { get; }
    }
}
