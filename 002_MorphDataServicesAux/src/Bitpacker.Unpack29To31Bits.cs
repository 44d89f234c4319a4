/*
 * Decodes bit-packed blocks where each group of 64 unsigned integers of width 29, 30 or 31 bits is
 * stored back to back, lowest bits first, across exactly 29, 30 or 31 UInt64 words. Each of the
 * three methods handles one width and loops over whole batches. Per batch it reads its word count
 * from src and writes 64 Int32 values to dest, then advances both pointers by those amounts. The
 * methods share no state, and the width is fixed by which method is called. src and dest must
 * cover every batch, since the pointers are never bounds-checked.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux;

public static partial class Bitpacker {
	/// <summary>
	/// Value k of a batch starts at bit 29*k of the batch's bit stream, that is word (29*k)/64 at
	/// offset (29*k)%64; the unrolled lines below hard-code those shifts. When numBatches is zero
	/// or negative the loop does nothing. Otherwise src must have 29*numBatches readable words and
	/// dest 64*numBatches writable Int32s.
	/// </summary>
	private static unsafe void Unpack64Integers_29b(Int32 numBatches, UInt64* src, Int32* dest) {
		for (Int32 batchNum = 0; batchNum < numBatches; batchNum++) {
			// All 29 words of the batch are loaded into locals first; most words feed two outputs
			// (the tail of one value and the head of the next), so each is read from memory once.
			UInt64 val_0 = *src;
			UInt64 val_1 = src[1];
			UInt64 val_2 = src[2];
			UInt64 val_3 = src[3];
			UInt64 val_4 = src[4];
			UInt64 val_5 = src[5];
			UInt64 val_6 = src[6];
			UInt64 val_7 = src[7];
			UInt64 val_8 = src[8];
			UInt64 val_9 = src[9];
			UInt64 val_10 = src[10];
			UInt64 val_11 = src[11];
			UInt64 val_12 = src[12];
			UInt64 val_13 = src[13];
			UInt64 val_14 = src[14];
			UInt64 val_15 = src[15];
			UInt64 val_16 = src[16];
			UInt64 val_17 = src[17];
			UInt64 val_18 = src[18];
			UInt64 val_19 = src[19];
			UInt64 val_20 = src[20];
			UInt64 val_21 = src[21];
			UInt64 val_22 = src[22];
			UInt64 val_23 = src[23];
			UInt64 val_24 = src[24];
			UInt64 val_25 = src[25];
			UInt64 val_26 = src[26];
			UInt64 val_27 = src[27];
			UInt64 val_28 = src[28];
			*dest = (Int32)(val_0 & 536870911ul);
			dest[1] = (Int32)((val_0 >> 29) & 536870911ul);
			// Value 2 starts at bit 58, so only 6 of its bits are in val_0 (bits 58..63); val_1 <<
			// 6 places the other 23 above them and the mask drops the rest of val_1. The same OR
			// of a right shift and a left shift appears wherever a value crosses a word boundary.
			dest[2] = (Int32)((val_0 >> 58 | val_1 << 6) & 536870911ul);
			dest[3] = (Int32)((val_1 >> 23) & 536870911ul);
			dest[4] = (Int32)((val_1 >> 52 | val_2 << 12) & 536870911ul);
			dest[5] = (Int32)((val_2 >> 17) & 536870911ul);
			dest[6] = (Int32)((val_2 >> 46 | val_3 << 18) & 536870911ul);
			dest[7] = (Int32)((val_3 >> 11) & 536870911ul);
			dest[8] = (Int32)((val_3 >> 40 | val_4 << 24) & 536870911ul);
			dest[9] = (Int32)((val_4 >> 5) & 536870911ul);
			// Starts at bit 290 = word 4 offset 34; 34 + 29 = 63, so the value fits inside one
			// word and needs no second source.
			dest[10] = (Int32)((val_4 >> 34) & 536870911ul);
			// Starts at bit 319 = word 4 offset 63, so val_4 contributes only its top bit and
			// val_5 << 1 supplies the remaining 28.
			dest[11] = (Int32)((val_4 >> 63 | val_5 << 1) & 536870911ul);
			dest[12] = (Int32)((val_5 >> 28) & 536870911ul);
			dest[13] = (Int32)((val_5 >> 57 | val_6 << 7) & 536870911ul);
			dest[14] = (Int32)((val_6 >> 22) & 536870911ul);
			dest[15] = (Int32)((val_6 >> 51 | val_7 << 13) & 536870911ul);
			dest[16] = (Int32)((val_7 >> 16) & 536870911ul);
			dest[17] = (Int32)((val_7 >> 45 | val_8 << 19) & 536870911ul);
			dest[18] = (Int32)((val_8 >> 10) & 536870911ul);
			dest[19] = (Int32)((val_8 >> 39 | val_9 << 25) & 536870911ul);
			dest[20] = (Int32)((val_9 >> 4) & 536870911ul);
			dest[21] = (Int32)((val_9 >> 33) & 536870911ul);
			dest[22] = (Int32)((val_9 >> 62 | val_10 << 2) & 536870911ul);
			dest[23] = (Int32)((val_10 >> 27) & 536870911ul);
			dest[24] = (Int32)((val_10 >> 56 | val_11 << 8) & 536870911ul);
			dest[25] = (Int32)((val_11 >> 21) & 536870911ul);
			dest[26] = (Int32)((val_11 >> 50 | val_12 << 14) & 536870911ul);
			dest[27] = (Int32)((val_12 >> 15) & 536870911ul);
			dest[28] = (Int32)((val_12 >> 44 | val_13 << 20) & 536870911ul);
			dest[29] = (Int32)((val_13 >> 9) & 536870911ul);
			dest[30] = (Int32)((val_13 >> 38 | val_14 << 26) & 536870911ul);
			dest[31] = (Int32)((val_14 >> 3) & 536870911ul);
			// Value 32 starts at bit 928 = word 14 offset 32, filling bits 32..60 of val_14.
			dest[32] = (Int32)((val_14 >> 32) & 536870911ul);
			dest[33] = (Int32)((val_14 >> 61 | val_15 << 3) & 536870911ul);
			dest[34] = (Int32)((val_15 >> 26) & 536870911ul);
			dest[35] = (Int32)((val_15 >> 55 | val_16 << 9) & 536870911ul);
			dest[36] = (Int32)((val_16 >> 20) & 536870911ul);
			dest[37] = (Int32)((val_16 >> 49 | val_17 << 15) & 536870911ul);
			dest[38] = (Int32)((val_17 >> 14) & 536870911ul);
			dest[39] = (Int32)((val_17 >> 43 | val_18 << 21) & 536870911ul);
			dest[40] = (Int32)((val_18 >> 8) & 536870911ul);
			dest[41] = (Int32)((val_18 >> 37 | val_19 << 27) & 536870911ul);
			dest[42] = (Int32)((val_19 >> 2) & 536870911ul);
			dest[43] = (Int32)((val_19 >> 31) & 536870911ul);
			dest[44] = (Int32)((val_19 >> 60 | val_20 << 4) & 536870911ul);
			dest[45] = (Int32)((val_20 >> 25) & 536870911ul);
			dest[46] = (Int32)((val_20 >> 54 | val_21 << 10) & 536870911ul);
			dest[47] = (Int32)((val_21 >> 19) & 536870911ul);
			dest[48] = (Int32)((val_21 >> 48 | val_22 << 16) & 536870911ul);
			dest[49] = (Int32)((val_22 >> 13) & 536870911ul);
			dest[50] = (Int32)((val_22 >> 42 | val_23 << 22) & 536870911ul);
			dest[51] = (Int32)((val_23 >> 7) & 536870911ul);
			dest[52] = (Int32)((val_23 >> 36 | val_24 << 28) & 536870911ul);
			dest[53] = (Int32)((val_24 >> 1) & 536870911ul);
			dest[54] = (Int32)((val_24 >> 30) & 536870911ul);
			dest[55] = (Int32)((val_24 >> 59 | val_25 << 5) & 536870911ul);
			dest[56] = (Int32)((val_25 >> 24) & 536870911ul);
			dest[57] = (Int32)((val_25 >> 53 | val_26 << 11) & 536870911ul);
			dest[58] = (Int32)((val_26 >> 18) & 536870911ul);
			dest[59] = (Int32)((val_26 >> 47 | val_27 << 17) & 536870911ul);
			dest[60] = (Int32)((val_27 >> 12) & 536870911ul);
			dest[61] = (Int32)((val_27 >> 41 | val_28 << 23) & 536870911ul);
			dest[62] = (Int32)((val_28 >> 6) & 536870911ul);
			// 64 * 29 = 1856 = 29 * 64 bits, so the last value ends exactly at bit 63 of val_28
			// and the batch leaves no padding bits.
			dest[63] = (Int32)((val_28 >> 35) & 536870911ul);
			// Step past the 29 words just consumed and the 64 values just written so the next
			// batch starts at the following block.
			src += 29;
			dest += 64;
		}
	}

	/// <summary>
	/// Same scheme with 30-bit values in 30 words per batch: value k starts at bit 30*k, with the
	/// same preconditions on src, dest and numBatches.
	/// </summary>
	private static unsafe void Unpack64Integers_30b(Int32 numBatches, UInt64* src, Int32* dest) {
		for (Int32 batchNum = 0; batchNum < numBatches; batchNum++) {
			UInt64 val_0 = *src;
			UInt64 val_1 = src[1];
			UInt64 val_2 = src[2];
			UInt64 val_3 = src[3];
			UInt64 val_4 = src[4];
			UInt64 val_5 = src[5];
			UInt64 val_6 = src[6];
			UInt64 val_7 = src[7];
			UInt64 val_8 = src[8];
			UInt64 val_9 = src[9];
			UInt64 val_10 = src[10];
			UInt64 val_11 = src[11];
			UInt64 val_12 = src[12];
			UInt64 val_13 = src[13];
			UInt64 val_14 = src[14];
			UInt64 val_15 = src[15];
			UInt64 val_16 = src[16];
			UInt64 val_17 = src[17];
			UInt64 val_18 = src[18];
			UInt64 val_19 = src[19];
			UInt64 val_20 = src[20];
			UInt64 val_21 = src[21];
			UInt64 val_22 = src[22];
			UInt64 val_23 = src[23];
			UInt64 val_24 = src[24];
			UInt64 val_25 = src[25];
			UInt64 val_26 = src[26];
			UInt64 val_27 = src[27];
			UInt64 val_28 = src[28];
			UInt64 val_29 = src[29];
			*dest = (Int32)(val_0 & 1073741823ul);
			dest[1] = (Int32)((val_0 >> 30) & 1073741823ul);
			// Value 2 starts at bit 60: 4 bits come from the top of val_0 and 26 from val_1
			// shifted left by 4.
			dest[2] = (Int32)((val_0 >> 60 | val_1 << 4) & 1073741823ul);
			dest[3] = (Int32)((val_1 >> 26) & 1073741823ul);
			dest[4] = (Int32)((val_1 >> 56 | val_2 << 8) & 1073741823ul);
			dest[5] = (Int32)((val_2 >> 22) & 1073741823ul);
			dest[6] = (Int32)((val_2 >> 52 | val_3 << 12) & 1073741823ul);
			dest[7] = (Int32)((val_3 >> 18) & 1073741823ul);
			dest[8] = (Int32)((val_3 >> 48 | val_4 << 16) & 1073741823ul);
			dest[9] = (Int32)((val_4 >> 14) & 1073741823ul);
			dest[10] = (Int32)((val_4 >> 44 | val_5 << 20) & 1073741823ul);
			dest[11] = (Int32)((val_5 >> 10) & 1073741823ul);
			dest[12] = (Int32)((val_5 >> 40 | val_6 << 24) & 1073741823ul);
			dest[13] = (Int32)((val_6 >> 6) & 1073741823ul);
			dest[14] = (Int32)((val_6 >> 36 | val_7 << 28) & 1073741823ul);
			dest[15] = (Int32)((val_7 >> 2) & 1073741823ul);
			// Value 16 starts at bit 480 = word 7 offset 32; 32 + 30 = 62, so it stays within
			// val_7.
			dest[16] = (Int32)((val_7 >> 32) & 1073741823ul);
			dest[17] = (Int32)((val_7 >> 62 | val_8 << 2) & 1073741823ul);
			dest[18] = (Int32)((val_8 >> 28) & 1073741823ul);
			dest[19] = (Int32)((val_8 >> 58 | val_9 << 6) & 1073741823ul);
			dest[20] = (Int32)((val_9 >> 24) & 1073741823ul);
			dest[21] = (Int32)((val_9 >> 54 | val_10 << 10) & 1073741823ul);
			dest[22] = (Int32)((val_10 >> 20) & 1073741823ul);
			dest[23] = (Int32)((val_10 >> 50 | val_11 << 14) & 1073741823ul);
			dest[24] = (Int32)((val_11 >> 16) & 1073741823ul);
			dest[25] = (Int32)((val_11 >> 46 | val_12 << 18) & 1073741823ul);
			dest[26] = (Int32)((val_12 >> 12) & 1073741823ul);
			dest[27] = (Int32)((val_12 >> 42 | val_13 << 22) & 1073741823ul);
			dest[28] = (Int32)((val_13 >> 8) & 1073741823ul);
			dest[29] = (Int32)((val_13 >> 38 | val_14 << 26) & 1073741823ul);
			dest[30] = (Int32)((val_14 >> 4) & 1073741823ul);
			dest[31] = (Int32)((val_14 >> 34) & 1073741823ul);
			// 32 * 30 = 960 = 15 * 64, so value 32 starts exactly at bit 0 of val_15 and needs no
			// shift. From here the second half repeats the first half's shifts on words 15..29.
			dest[32] = (Int32)(val_15 & 1073741823ul);
			dest[33] = (Int32)((val_15 >> 30) & 1073741823ul);
			dest[34] = (Int32)((val_15 >> 60 | val_16 << 4) & 1073741823ul);
			dest[35] = (Int32)((val_16 >> 26) & 1073741823ul);
			dest[36] = (Int32)((val_16 >> 56 | val_17 << 8) & 1073741823ul);
			dest[37] = (Int32)((val_17 >> 22) & 1073741823ul);
			dest[38] = (Int32)((val_17 >> 52 | val_18 << 12) & 1073741823ul);
			dest[39] = (Int32)((val_18 >> 18) & 1073741823ul);
			dest[40] = (Int32)((val_18 >> 48 | val_19 << 16) & 1073741823ul);
			dest[41] = (Int32)((val_19 >> 14) & 1073741823ul);
			dest[42] = (Int32)((val_19 >> 44 | val_20 << 20) & 1073741823ul);
			dest[43] = (Int32)((val_20 >> 10) & 1073741823ul);
			dest[44] = (Int32)((val_20 >> 40 | val_21 << 24) & 1073741823ul);
			dest[45] = (Int32)((val_21 >> 6) & 1073741823ul);
			dest[46] = (Int32)((val_21 >> 36 | val_22 << 28) & 1073741823ul);
			dest[47] = (Int32)((val_22 >> 2) & 1073741823ul);
			dest[48] = (Int32)((val_22 >> 32) & 1073741823ul);
			dest[49] = (Int32)((val_22 >> 62 | val_23 << 2) & 1073741823ul);
			dest[50] = (Int32)((val_23 >> 28) & 1073741823ul);
			dest[51] = (Int32)((val_23 >> 58 | val_24 << 6) & 1073741823ul);
			dest[52] = (Int32)((val_24 >> 24) & 1073741823ul);
			dest[53] = (Int32)((val_24 >> 54 | val_25 << 10) & 1073741823ul);
			dest[54] = (Int32)((val_25 >> 20) & 1073741823ul);
			dest[55] = (Int32)((val_25 >> 50 | val_26 << 14) & 1073741823ul);
			dest[56] = (Int32)((val_26 >> 16) & 1073741823ul);
			dest[57] = (Int32)((val_26 >> 46 | val_27 << 18) & 1073741823ul);
			dest[58] = (Int32)((val_27 >> 12) & 1073741823ul);
			dest[59] = (Int32)((val_27 >> 42 | val_28 << 22) & 1073741823ul);
			dest[60] = (Int32)((val_28 >> 8) & 1073741823ul);
			dest[61] = (Int32)((val_28 >> 38 | val_29 << 26) & 1073741823ul);
			dest[62] = (Int32)((val_29 >> 4) & 1073741823ul);
			dest[63] = (Int32)((val_29 >> 34) & 1073741823ul);
			// Advance by the 30 words of one batch and the 64 values it produced.
			src += 30;
			dest += 64;
		}
	}

	/// <summary>
	/// 31-bit variant: 31 words per batch, value k at bit 31*k. Because 31 and 64 share no factor,
	/// no value after the first starts on a word boundary, unlike the 30-bit case.
	/// </summary>
	private static unsafe void Unpack64Integers_31b(Int32 numBatches, UInt64* src, Int32* dest) {
		for (Int32 batchNum = 0; batchNum < numBatches; batchNum++) {
			UInt64 val_0 = *src;
			UInt64 val_1 = src[1];
			UInt64 val_2 = src[2];
			UInt64 val_3 = src[3];
			UInt64 val_4 = src[4];
			UInt64 val_5 = src[5];
			UInt64 val_6 = src[6];
			UInt64 val_7 = src[7];
			UInt64 val_8 = src[8];
			UInt64 val_9 = src[9];
			UInt64 val_10 = src[10];
			UInt64 val_11 = src[11];
			UInt64 val_12 = src[12];
			UInt64 val_13 = src[13];
			UInt64 val_14 = src[14];
			UInt64 val_15 = src[15];
			UInt64 val_16 = src[16];
			UInt64 val_17 = src[17];
			UInt64 val_18 = src[18];
			UInt64 val_19 = src[19];
			UInt64 val_20 = src[20];
			UInt64 val_21 = src[21];
			UInt64 val_22 = src[22];
			UInt64 val_23 = src[23];
			UInt64 val_24 = src[24];
			UInt64 val_25 = src[25];
			UInt64 val_26 = src[26];
			UInt64 val_27 = src[27];
			UInt64 val_28 = src[28];
			UInt64 val_29 = src[29];
			UInt64 val_30 = src[30];
			*dest = (Int32)(val_0 & 2147483647ul);
			dest[1] = (Int32)((val_0 >> 31) & 2147483647ul);
			// Value 2 starts at bit 62: 2 bits from val_0 and 29 from val_1 << 2.
			dest[2] = (Int32)((val_0 >> 62 | val_1 << 2) & 2147483647ul);
			dest[3] = (Int32)((val_1 >> 29) & 2147483647ul);
			dest[4] = (Int32)((val_1 >> 60 | val_2 << 4) & 2147483647ul);
			dest[5] = (Int32)((val_2 >> 27) & 2147483647ul);
			dest[6] = (Int32)((val_2 >> 58 | val_3 << 6) & 2147483647ul);
			dest[7] = (Int32)((val_3 >> 25) & 2147483647ul);
			dest[8] = (Int32)((val_3 >> 56 | val_4 << 8) & 2147483647ul);
			dest[9] = (Int32)((val_4 >> 23) & 2147483647ul);
			dest[10] = (Int32)((val_4 >> 54 | val_5 << 10) & 2147483647ul);
			dest[11] = (Int32)((val_5 >> 21) & 2147483647ul);
			dest[12] = (Int32)((val_5 >> 52 | val_6 << 12) & 2147483647ul);
			dest[13] = (Int32)((val_6 >> 19) & 2147483647ul);
			dest[14] = (Int32)((val_6 >> 50 | val_7 << 14) & 2147483647ul);
			dest[15] = (Int32)((val_7 >> 17) & 2147483647ul);
			dest[16] = (Int32)((val_7 >> 48 | val_8 << 16) & 2147483647ul);
			dest[17] = (Int32)((val_8 >> 15) & 2147483647ul);
			dest[18] = (Int32)((val_8 >> 46 | val_9 << 18) & 2147483647ul);
			dest[19] = (Int32)((val_9 >> 13) & 2147483647ul);
			dest[20] = (Int32)((val_9 >> 44 | val_10 << 20) & 2147483647ul);
			dest[21] = (Int32)((val_10 >> 11) & 2147483647ul);
			dest[22] = (Int32)((val_10 >> 42 | val_11 << 22) & 2147483647ul);
			dest[23] = (Int32)((val_11 >> 9) & 2147483647ul);
			dest[24] = (Int32)((val_11 >> 40 | val_12 << 24) & 2147483647ul);
			dest[25] = (Int32)((val_12 >> 7) & 2147483647ul);
			dest[26] = (Int32)((val_12 >> 38 | val_13 << 26) & 2147483647ul);
			dest[27] = (Int32)((val_13 >> 5) & 2147483647ul);
			dest[28] = (Int32)((val_13 >> 36 | val_14 << 28) & 2147483647ul);
			dest[29] = (Int32)((val_14 >> 3) & 2147483647ul);
			// Value 30 starts at bit 930 = word 14 offset 34: val_14 supplies 30 bits and val_15
			// << 30 the last one.
			dest[30] = (Int32)((val_14 >> 34 | val_15 << 30) & 2147483647ul);
			dest[31] = (Int32)((val_15 >> 1) & 2147483647ul);
			dest[32] = (Int32)((val_15 >> 32) & 2147483647ul);
			// Value 33 starts at bit 1023, the top bit of val_15, so the next 30 bits come from
			// val_16.
			dest[33] = (Int32)((val_15 >> 63 | val_16 << 1) & 2147483647ul);
			dest[34] = (Int32)((val_16 >> 30) & 2147483647ul);
			dest[35] = (Int32)((val_16 >> 61 | val_17 << 3) & 2147483647ul);
			dest[36] = (Int32)((val_17 >> 28) & 2147483647ul);
			dest[37] = (Int32)((val_17 >> 59 | val_18 << 5) & 2147483647ul);
			dest[38] = (Int32)((val_18 >> 26) & 2147483647ul);
			dest[39] = (Int32)((val_18 >> 57 | val_19 << 7) & 2147483647ul);
			dest[40] = (Int32)((val_19 >> 24) & 2147483647ul);
			dest[41] = (Int32)((val_19 >> 55 | val_20 << 9) & 2147483647ul);
			dest[42] = (Int32)((val_20 >> 22) & 2147483647ul);
			dest[43] = (Int32)((val_20 >> 53 | val_21 << 11) & 2147483647ul);
			dest[44] = (Int32)((val_21 >> 20) & 2147483647ul);
			dest[45] = (Int32)((val_21 >> 51 | val_22 << 13) & 2147483647ul);
			dest[46] = (Int32)((val_22 >> 18) & 2147483647ul);
			dest[47] = (Int32)((val_22 >> 49 | val_23 << 15) & 2147483647ul);
			dest[48] = (Int32)((val_23 >> 16) & 2147483647ul);
			dest[49] = (Int32)((val_23 >> 47 | val_24 << 17) & 2147483647ul);
			dest[50] = (Int32)((val_24 >> 14) & 2147483647ul);
			dest[51] = (Int32)((val_24 >> 45 | val_25 << 19) & 2147483647ul);
			dest[52] = (Int32)((val_25 >> 12) & 2147483647ul);
			dest[53] = (Int32)((val_25 >> 43 | val_26 << 21) & 2147483647ul);
			dest[54] = (Int32)((val_26 >> 10) & 2147483647ul);
			dest[55] = (Int32)((val_26 >> 41 | val_27 << 23) & 2147483647ul);
			dest[56] = (Int32)((val_27 >> 8) & 2147483647ul);
			dest[57] = (Int32)((val_27 >> 39 | val_28 << 25) & 2147483647ul);
			dest[58] = (Int32)((val_28 >> 6) & 2147483647ul);
			dest[59] = (Int32)((val_28 >> 37 | val_29 << 27) & 2147483647ul);
			dest[60] = (Int32)((val_29 >> 4) & 2147483647ul);
			dest[61] = (Int32)((val_29 >> 35 | val_30 << 29) & 2147483647ul);
			dest[62] = (Int32)((val_30 >> 2) & 2147483647ul);
			// Bits 33..63 of val_30; 64 * 31 = 1984 = 31 * 64, so the block is used to its last
			// bit.
			dest[63] = (Int32)((val_30 >> 33) & 2147483647ul);
			// Move to the next 31-word block and the next 64 output slots.
			src += 31;
			dest += 64;
		}
	}
}
