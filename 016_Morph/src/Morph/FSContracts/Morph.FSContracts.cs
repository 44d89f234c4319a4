/*
 * Packs non-negative integers into fixed-width bit fields inside ulong words. Both the word store
 * and the per-value width grow on demand. CompressedBitProtoArray is the mutable builder: Add
 * appends at a write cursor made of a word index (currentElement) and a bit offset (byteOffset).
 * When a larger value arrives, Add re-packs every stored value at the new width, and it doubles
 * capacity when the cursor reaches the last word. GetCount and the indexer read back through the
 * same cursor arithmetic, and ToColumnVector trims unused words and passes them to
 * CompressedBitArray.create.
 */
namespace Morph.FSContracts
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class CompressedBitArrayDebugView
    {
        /// <summary>
        /// Chooses the header text by comparing length with maxItems: with length 500 and maxItems
        /// 100 it reads "Shown first 100 of 500", otherwise "Show all N items".
        /// </summary>
        public string ItemsCnt { get { if (this.bitArray._length > this.maxItems) { global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, string>> format = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, string>>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, string>>, global::Microsoft.FSharp.Core.Unit, string, string, global::System.Tuple<int, int>>("Shown first %d of %d\n")); return global::Microsoft.FSharp.Core.FSharpFunc<int, int>.InvokeFast<string>(format, this.maxItems, this.bitArray._length); } return global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<global::Microsoft.FSharp.Core.FSharpFunc<int, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<int, string>, global::Microsoft.FSharp.Core.Unit, string, string, int>("Show all %d items\n")).Invoke(this.bitArray._length); } }

        /// <summary>
        /// Returns cachedItems exactly as stored; nothing is recomputed on read.
        /// </summary>
        public int[] Items { get { return this.cachedItems; } }

        /// <summary>
        /// Hands out the packed array's own word array, not a copy, so edits made through it change
        /// the array.
        /// </summary>
        public ulong[] RawArray { get { return this.bitArray._array; } }

        public int BitWidth { get { return this.bitArray._bitWidth; } }

        public int Length { get { return this.bitArray._length; } }

        public ulong CountUL { get { return this.bitArray._countUL; } }

        public ulong BitWidthUL { get { return this.bitArray._bitWidthUL; } }

        public ulong Mask { get { return this.bitArray._mask; } }

        internal CompressedBitArray bitArray;

        internal int maxItems;

        internal int[] cachedItems;
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class CompressedBitProtoArray
    {
        /// <summary>
        /// Re-packs existing values at the new width. It walks source bit positions (i, num6) with
        /// the old width until they reach the write cursor, then ORs each value into a fresh array
        /// at (j, num7) and spills its high bits into the next word when they cross bit 64. The new
        /// capacity is max(capacity, 2 × count), capped at MaxSize. With count 0 nothing is
        /// re-packed; only the width, mask, maxInt and maxByteOffset are reset.
        /// </summary>
        public int BitWidth { get { return this.bitWidth; } set { CompressedBitProtoArray _this = this; int count = _this.GetCount(); if (count > 0) { int num = this.capacity; int num2 = count << 1; int num3; if (num < num2) { num3 = num2; } else { num3 = num; } int num4 = num3; if ((uint)num4 > (uint)global::Morph.FSContracts.CompressedBitProtoArray.MaxSize) { num4 = global::Morph.FSContracts.CompressedBitProtoArray.MaxSize; } int num5 = _this.CountWordsFor(num4, value); ulong[] array = global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<ulong>(num5); int i = 0; int num6 = 0; int j = 0; int num7 = 0; while (i != this.currentElement || num6 != this.byteOffset) { if (num6 >= 64) { num6 -= 64; i++; } if (num7 >= 64) { num7 -= 64; j++; } ulong[] array2 = this.store; ulong num8 = this.currentMask; int num9 = i; int num10 = num6; int val = this.bitWidth; int num11 = j; int num12 = num7; int num13 = 64 - num10; ulong num14; if (val <= num13) { num14 = (array2[num9] >> num10 & num8); } else { num14 = (array2[num9] >> num10 | (array2[num9 + 1] & (1UL << (val - num13)) - 1UL) << num13); } ulong num15 = num14; array[num11] = array[num11] | num15 << num12; int num16 = 64 - num12; int num17 = value - num16; if (num17 > 0) { array[num11 + 1] = array[num11 + 1] | num15 >> num16; } num6 += _this.bitWidth; num7 += value; } if (num7 >= 64) { num7 -= 64; j++; } this.capacity = num4; this.currentElement = j; this.byteOffset = num7; this.store = array; } this.bitWidth = value; int num18 = this.bitWidth; this.maxInt = (1 << num18) - 1; this.currentMask = (ulong)this.maxInt; this.maxByteOffset = 64 - this.bitWidth; } }

        /// <summary>
        /// Upper bound for Capacity; both setters clamp to it.
        /// </summary>
        public static int MaxSize { get { return 2146435071; } }

        /// <summary>
        /// Keeps only the words the cursor has touched: an offset of 0 adds none, up to 64 adds
        /// one, and above 64 adds two because the last value spilled over. With earlyDereference
        /// set, the builder drops its store reference afterwards.
        /// </summary>
        public CompressedBitArray ToColumnVector() { CompressedBitProtoArray _this = this; int num = this.currentElement; int num2; if (this.byteOffset == 0) { num2 = 0; } else if (this.byteOffset <= 64) { num2 = 1; } else { num2 = 2; } int num3 = num + num2; ulong[] array; if (num3 != this.store.Length) { array = global::Microsoft.FSharp.Collections.ArrayModule.Take<ulong>(num3, this.store); } else { array = this.store; } ulong[] store = array; if (this.earlyDereference) { this.store = null; } return global::Morph.FSContracts.CompressedBitArray.create(store, this.bitWidth, _this.GetCount()); }

        /// <summary>
        /// Rejects negative values and widens the width when value exceeds maxInt. Otherwise, when
        /// byteOffset passes maxByteOffset, the next value will not fit in the current word. At 64
        /// or more the cursor moves to the next word, and at less than 64 the value straddles into
        /// the next word. Either way capacity doubles if that word does not exist yet. With width
        /// 5, maxByteOffset is 59, so the thirteenth value starts at bit 60 and writes 4 bits into
        /// word 0 and 1 bit into word 1.
        /// </summary>
        public void Add(int value) { CompressedBitProtoArray _this = this; if (value > this.maxInt) { CompressedBitProtoArray _this2 = this; int num; switch (value) { case 0: num = 1; break; default: num = (int)global::System.Math.Floor(global::System.Math.Log(value) / global::Morph.FSContracts.BitUtils.Log2) + 1; break; } _this2.BitWidth = num; } else if (value >= 0) { if (this.byteOffset > this.maxByteOffset) { if (this.byteOffset >= 64) { this.currentElement++; this.byteOffset -= 64; if (this.currentElement == this.store.Length) { _this.Capacity = this.capacity << 1; } } else if (this.currentElement == this.store.Length - 1) { _this.Capacity = this.capacity << 1; } } } else { throw new global::System.ArgumentOutOfRangeException(); } ulong[] array = this.store; int index = this.currentElement; int num2 = this.byteOffset; int bitWidth = this.bitWidth; if (num2 == 0) { array[index] = (ulong)value; } else { array[index] = array[index] | (ulong)value << num2; int num4 = 64 - num2; int num5 = bitWidth - num4; if (num5 > 0) { index = index + 1; array[index] = array[index] | (ulong)(value >> num4); } } this.byteOffset += this.bitWidth; }

        /// <summary>
        /// Fails when asked for fewer slots than the values already added. It reallocates only if
        /// the word count changes, copies just the words holding current values, and then
        /// recomputes capacity from whole words. For example, asking for 14 slots at width 5 gives
        /// 2 words, and capacity becomes 128 / 5 = 25.
        /// </summary>
        public int Capacity { get { return this.capacity; } set { CompressedBitProtoArray _this = this; int count = _this.GetCount(); int num = value; if (value < count) { global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>> fail = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit, string, global::Microsoft.FSharp.Core.Unit, global::System.Tuple<int, int>>("Cannot set the capacity (%d) less than the current number of elements added (%d)")); global::Microsoft.FSharp.Core.FSharpFunc<int, int>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(fail, value, count); } else if ((uint)num > 2146435071u) { num = 2146435071; } int num2 = _this.CountWordsFor(num, this.bitWidth); if (num2 != this.store.Length) { ulong[] array = global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<ulong>(num2); int num3 = _this.CountWordsFor(count, this.bitWidth); if (num3 > 0) { global::System.Array.Copy(this.store, 0, array, 0, num3); } this.store = array; this.capacity = (int)(array.Length * 64L / this.bitWidth); } } }

        public int this[int index] {
            get
            {
                CompressedBitProtoArray _this = this;
                ulong num = (ulong)index;
                // A negative index becomes a huge unsigned value here, so it is rejected along
                // with indices past the end.
                if (num >= (ulong)(long)_this.GetCount())
                {
                    throw new global::System.IndexOutOfRangeException();
                }
                ulong num2 = num * (ulong)this.bitWidth;
                int num3 = (int)(num2 >> 6);
                int num4 = (int)(num2 & 63UL);
                ulong[] array = this.store;
                ulong num5 = this.currentMask;
                int num6 = this.bitWidth;
                int num7 = 64 - num4;
                ulong num8;
                // The value crosses a word boundary: the low bits come from this word and the rest
                // from the next. With width 5 and index 12, bit 60 yields 4 bits from word 0 plus
                // 1 bit shifted up by 4.
                if (num6 > num7)
                {
                    ulong num9 = array[num3] >> num4;
                    ulong num10 = array[num3 + 1] & (1UL << (num6 - num7)) - 1UL;
                    num8 = (num9 | num10 << num7);
                }
                else
                {
                    num8 = (array[num3] >> num4 & num5);
                }
                return (int)num8;
            }
        }

        public int GetCount()
        {
            // Converts the cursor into a value count: word 1 at offset 6 with width 5 gives (64 +
            // 6) / 5 = 14.
            return (int)((((long)this.currentElement << 6) + this.byteOffset) / this.bitWidth);
        }

        /// <summary>
        /// Returns the same instance so the call can be chained before ToColumnVector.
        /// </summary>
        public CompressedBitProtoArray DisableEarlyDereference()
        {
            this.earlyDereference = false;
            return this;
        }

        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal int CountWordsFor(int n, int bitWidth)
        {
            // Computes ceiling(n × bitWidth / 64) in ulong so the product cannot overflow int; 14
            // values of 5 bits need 70 bits, which is 2 words.
            ulong num = (ulong)n * (ulong)bitWidth;
            ulong num2 = num >> 6;
            ulong num3 = num & 63UL;
            int result;
            if (num3 > 0UL)
            {
                result = (int)num2 + 1;
            }
            else
            {
                result = (int)num2;
            }
            return result;
        }

        internal int bitWidth;

        /// <summary>
        /// Largest value storable at the current width, (1 &lt;&lt; bitWidth) − 1; currentMask
        /// holds the same value as ulong.
        /// </summary>
        internal int maxInt;

        internal ulong currentMask;

        /// <summary>
        /// Highest bit offset at which a whole value still fits in one word, 64 − bitWidth.
        /// </summary>
        internal int maxByteOffset;

        internal int currentElement;

        /// <summary>
        /// Bit offset within currentElement, despite its name. After an Add it may reach 64 or more
        /// until the next Add moves the cursor.
        /// </summary>
        internal int byteOffset;

        internal ulong[] store;

        internal int capacity;

        internal bool earlyDereference;
    }
}
