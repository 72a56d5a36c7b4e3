namespace NationalInstruments.Controls
{
    /// <summary>
    /// The object a <see cref="INameControlProvider"/> interprets, handed in by the caller.
    /// </summary>
    public interface INameControlTarget
    {
    }
}
