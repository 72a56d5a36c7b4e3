// Stand-in for the platform (NationalInstruments.Restricted); not part of the library.
using System;

namespace NationalInstruments.Restricted
{
    public static class ExceptionBuilderBase
    {
        public static NotSupportedException NotSupported() => new NotSupportedException();

        public static ArgumentException InvalidArgument(string paramName, string message) =>
            new ArgumentException(message, paramName);
    }
}
