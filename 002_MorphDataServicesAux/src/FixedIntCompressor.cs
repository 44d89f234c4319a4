/*
 * Adds Add64, which copies 64 integers straight into the buffer when they fit and writes out a
 * full buffer, otherwise adding them one at a time via Add; ShouldRecompress returns false.
 */
using System;

namespace Morph.DataServices.Aux;
public sealed class FixedIntCompressor : IntCompressorBase {
	public FixedIntCompressor (Int32 capacity, Int32 maxInt) : base(capacity, maxInt) {}

	protected override Boolean ShouldRecompress {
		get => false;
	}

	internal unsafe void Add64 (Int32* batchOf64) {
		if (_usedBufferLength + 64 <= BufferCapacity) {
			fixed (Int32* b = _buffer.Data) {
				// 256 bytes is 64 four-byte Int32 values.
				Buffer.MemoryCopy(batchOf64, b + _usedBufferLength, 256, 256);
			}
			_usedBufferLength += 64;
			if (_usedBufferLength >= BufferCapacity) {
				WriteBufferToCompressedData(false);
				_usedBufferLength = 0;
			}
		} else {
			for (Int32 i = 0; i < 64; i++) {
				Add(batchOf64[i]);
			}
		}
	}
}
