/*
 * Bit flags for multiple selection, so List and Range can be combined.
 */
using System;

namespace NationalInstruments.Controls
{
    [Flags]
    public enum MultipleSelectionModes
    {
        None = 0,
        List = 1,
        Range = 2
    }
}
