using System;

namespace Morph.DataServices.Aux;

/// <summary>
/// What FinishCompression hands back: the packed words, the width of one value and the number of
/// values.
/// </summary>
public readonly struct CompressionResult
{
	public readonly ulong[] Data;
	public readonly byte BitWidth;
	public readonly int Count;

	public CompressionResult (ulong[] data, byte bitWidth, int count) {
		Data = data;
		BitWidth = bitWidth;
		Count = count;
	}
}

/// <summary>
/// Packs a stream of non-negative ints into 64-bit words at a fixed bit width, taken from the
/// largest value announced (maxInt). Values are staged in a buffer and packed 64 at a time by
/// Bitpacker. A value wider than the current width makes the compressor repack what it holds at
/// the wider width, unless ShouldRecompress says no; then the value is refused.
/// </summary>
public abstract class IntCompressorBase {
	/// <summary>
	/// How FinishCompression sizes the packed words it returns.
	/// </summary>
	public enum TrimmingMode {
		/// <summary>The words are returned as allocated, possibly longer than needed.</summary>
		NoTrim,
		/// <summary>The words are cut to the length the values need.</summary>
		Trim,
		/// <summary>The words are cut only when more than half of them are unused.</summary>
		MostPreventingReallocation,
		/// <summary>As Trim: the count stays, the words are cut to it.</summary>
		LengthPreservingShortening,
		/// <summary>As Trim, the width being the one of the vocabulary's largest index (maxInt).</summary>
		ExactlyVocabulary,
		/// <summary>As Trim: the words are cut to what the values need at the width of the largest value added.</summary>
		TrimToLargestPositiveValue,
		/// <summary>NoTrim under the name some callers use.</summary>
		NoTrimming = NoTrim
	}

	protected struct StagingBuffer {
		public Int32[] Data;
	}

	private const Int32 MaxStagingLength = 4096;

	/// <summary>
	/// Values added but not packed yet; BufferCapacity is a multiple of 64.
	/// </summary>
	protected StagingBuffer _buffer;
	protected Int32 _usedBufferLength;

	private ulong[] _packed;
	private Int32 _packedCount;
	private byte _bitWidth;
	private Int32 _maxForWidth;

	protected IntCompressorBase (Int32 capacity, Int32 maxInt) {
		if (capacity < 0)
			throw new ArgumentOutOfRangeException(nameof(capacity));
		if (maxInt < 0)
			throw new ArgumentOutOfRangeException(nameof(maxInt));

		_bitWidth = Bitfuncs.CalculateBitWidth(maxInt);
		_maxForWidth = Bitfuncs.MaxValueForBitWidth(_bitWidth);
		_packed = new ulong[Bitfuncs.GetNeededUInt64StorageSize(capacity, _bitWidth)];
		Int32 staging = Math.Min(MaxStagingLength, Math.Max(64, (capacity + 63) & ~63));
		_buffer = new StagingBuffer { Data = new Int32[staging] };
	}

	protected Int32 BufferCapacity => _buffer.Data.Length;

	/// <summary>
	/// When false, a value wider than the width of maxInt is refused instead of widening.
	/// </summary>
	protected virtual Boolean ShouldRecompress => true;

	/// <summary>The number of values added so far.</summary>
	public Int32 Count => _packedCount + _usedBufferLength;

	/// <summary>The current bit width of one value.</summary>
	public byte BitWidth => _bitWidth;

	/// <summary>
	/// The value added at index (0 to Count - 1), packed or still staged.
	/// </summary>
	public Int32 this[Int32 index] {
		get {
			if ((uint)index >= (uint)Count)
				throw new ArgumentOutOfRangeException(nameof(index));
			return index < _packedCount ? ValueAt(index) : _buffer.Data[index - _packedCount];
		}
	}

	public void Add (Int32 value) {
		if ((uint)value > (uint)_maxForWidth)
			Widen(value);

		_buffer.Data[_usedBufferLength] = value;
		_usedBufferLength++;
		if (_usedBufferLength >= BufferCapacity) {
			WriteBufferToCompressedData(false);
			_usedBufferLength = 0;
		}
	}

	/// <summary>
	/// Packs the staged values behind the ones packed before. Only the last write (isLastWrite)
	/// may hold a count that is not a multiple of 64, since every other write has to end on a
	/// word boundary. The caller resets _usedBufferLength.
	/// </summary>
	protected void WriteBufferToCompressedData (Boolean isLastWrite) {
		Int32 count = _usedBufferLength;
		if (count == 0)
			return;
		if (!isLastWrite && count % 64 != 0)
			throw new InvalidOperationException("Only the last write may end inside a batch of 64 values.");

		Int32 wordOffset = (Int32)(((long)_packedCount * _bitWidth) >> 6);
		Int32 needed = Bitfuncs.GetNeededUInt64StorageSize((long)_packedCount + count, _bitWidth);
		if (needed > _packed.Length) {
			Int32 grown = Math.Min(Bitfuncs.MaxArrayLength / 8, Math.Max(needed, _packed.Length + (_packed.Length >> 1)));
			Array.Resize(ref _packed, grown);
		}

		Bitpacker.Compress(_buffer.Data.AsSpan(0, count), _packed.AsSpan(wordOffset), _bitWidth);
		_packedCount += count;
	}

	/// <summary>
	/// Packs what is staged and returns the words, the width and the count; the compressor is not
	/// to be used afterwards.
	/// </summary>
	public CompressionResult FinishCompression (TrimmingMode mode) {
		WriteBufferToCompressedData(true);
		_usedBufferLength = 0;

		Int32 needed = Bitfuncs.GetNeededUInt64StorageSize(_packedCount, _bitWidth);
		ulong[] data = _packed;
		Boolean cut = mode switch {
			TrimmingMode.NoTrim => false,
			TrimmingMode.MostPreventingReallocation => data.Length - needed > data.Length / 2,
			_ => data.Length > needed
		};
		if (cut)
			Array.Resize(ref data, needed);

		return new CompressionResult(data, _bitWidth, _packedCount);
	}

	/// <summary>
	/// Repacks the values held so far at the width of value.
	/// </summary>
	private void Widen (Int32 value) {
		if (value < 0)
			throw new ArgumentOutOfRangeException(nameof(value), "Only non-negative values can be compressed.");
		if (!ShouldRecompress)
			throw new ArgumentOutOfRangeException(nameof(value), $"The value {value} does not fit into {_bitWidth} bits.");

		byte newWidth = Bitfuncs.CalculateBitWidth(value);
		Int32[] values = new Int32[_packedCount];
		for (Int32 i = 0; i < _packedCount; i++)
			values[i] = ValueAt(i);

		Int32 capacityInValues = (Int32)Math.Min(int.MaxValue, (long)_packed.Length * 64 / _bitWidth);
		_packed = new ulong[Bitfuncs.GetNeededUInt64StorageSize(Math.Max(capacityInValues, _packedCount), newWidth)];
		_bitWidth = newWidth;
		_maxForWidth = Bitfuncs.MaxValueForBitWidth(newWidth);
		Bitpacker.Compress(values, _packed, newWidth);
	}

	private Int32 ValueAt (Int32 idx) {
		long bit = (long)idx * _bitWidth;
		Int32 word = (Int32)(bit >> 6);
		Int32 offset = (Int32)(bit & 63);
		ulong value = _packed[word] >> offset;
		if (offset + _bitWidth > 64)
			value |= _packed[word + 1] << (64 - offset);
		return (Int32)(value & Bitfuncs.Mask(_bitWidth));
	}
}
