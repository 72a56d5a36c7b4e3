namespace NationalInstruments.Controls
{
    /// <summary>
    /// The size of the icon asked of a provider.
    /// </summary>
    public enum NameControlIconSize
    {
        Small
    }
}
