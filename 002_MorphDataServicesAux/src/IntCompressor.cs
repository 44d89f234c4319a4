/*
 * Adds no behaviour to the base; the parameterless constructor uses capacity 64 and maxInt 1.
 */
using System;

namespace Morph.DataServices.Aux;

public sealed class IntCompressor : IntCompressorBase {
	public IntCompressor (Int32 capacity, Int32 maxInt) : base(capacity, maxInt) {}

	public IntCompressor () : base(64, 1) {}
}
