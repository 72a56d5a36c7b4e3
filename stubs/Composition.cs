// Stand-in for the platform's composition (NationalInstruments.Composition); not part of the
// library. The host is handed in by the program that loads the library.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Composition
{
    public interface ICompositionHost
    {
        IEnumerable<Lazy<T, TMetadata>> GetExports<T, TMetadata>();
    }
}
