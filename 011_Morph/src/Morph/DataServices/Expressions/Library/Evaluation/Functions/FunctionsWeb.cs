using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    /// <summary>
    /// The web functions' module values. Their storage and start-up stand in WebFunctionRegistry
    /// (the module's static class): the two-digit hex table, and the reader and navigator of the
    /// empty document that XML lookups start from.
    /// </summary>
    public static partial class FunctionsWeb
    {
        internal static StringReader dummyReader => WebFunctionRegistry.EmbeddedTextReader;

        internal static XPathNavigator dummyNavigator => WebFunctionRegistry.DummyDocumentNavigator;

        /// <summary>
        /// The pairs of the hex table: each byte 0 to 255 under its two-digit lower-case hex text
        /// ("00" to "ff"). The arguments are the generated sequence's start state (the byte, the
        /// current pair, the step and the enumerator); the registry starts it at (0, null, 0, null).
        /// </summary>
        internal sealed class ByteHexTupleSequence : IEnumerable<Tuple<string, byte>>
        {
            private readonly int first;

            internal ByteHexTupleSequence(int value, Tuple<string, byte> current, int pc, IEnumerator<int> enumerator)
            {
                first = value;
            }

            public IEnumerator<Tuple<string, byte>> GetEnumerator()
            {
                for (int i = first; i < 256; i++)
                    yield return Tuple.Create(i.ToString("x2"), (byte)i);
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
