/*
 * Computes a 128-bit hash of a byte array held in two 64-bit state words. ProcessData seeds the
 * state, feeds each full 16-byte block through ProcessBlock and any leftover bytes through
 * ProcessTail, and the Hash getter then finalizes the state into 16 bytes. ComputeHash runs that
 * sequence and returns base64 text. The state lives in instance fields, so Hash must be read right
 * after ProcessData on the same instance.
 */
using System;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices
{
    [Serializable()]
    public partial class MurMurHash3
    {
        /// <summary>
        /// Count of input bytes consumed: ProcessData sets it to the full-block bytes and
        /// ProcessTail adds the tail, so it ends equal to the input length and is XORed into both
        /// state words at finalization.
        /// </summary>
        internal ulong length;
        internal uint seed;
        internal ulong State1;
        internal ulong State2;
        
        /// <summary>
        /// Finalization rewrites State1 and State2 in place, so reading Hash a second time without
        /// a new ProcessData yields different bytes.
        /// </summary>
        public byte[] Hash
        {
            get
            {
                State1 = State1 ^ length;
                State2 = State2 ^ length;
                State1 = State1 + State2;
                State2 = State1 + State2;
                State1 = FinalMix(State1);
                State2 = FinalMix(State2);
                State1 = State1 + State2;
                State2 = State1 + State2;
                // State1 fills bytes 0-7 and State2 bytes 8-15, each in BitConverter's platform
                // byte order.
                byte[] bb = new byte[ByteLength()];
                Array.Copy(BitConverter.GetBytes(State1), 0, bb, 0, 8);
                Array.Copy(BitConverter.GetBytes(State2), 0, bb, 8, 8);
                return bb;
            }
        }
        
        public string ComputeHash(byte[] bb)
        {
            ProcessData(bb);
            // 16 bytes encode to 24 base64 characters whose last two are padding, so Substring(0,
            // 22) keeps only the data characters.
            return Convert.ToBase64String(Hash, 0, (int)ByteLength()).Substring(0, 22);
        }
        
        internal static ulong ByteLength() { return 16UL; }
        internal static ulong MixConstant1() { return 9782798678568883157UL; }
        internal static ulong MixConstant2() { return 5545529020109919103UL; }
        
        internal ulong MixFirst(ulong k1)
        {
            return IntHelpers.RotateLeft(k1 * MixConstant1(), 31) * MixConstant2();
        }
        internal ulong MixSecond(ulong k2)
        {
            return IntHelpers.RotateLeft(k2 * MixConstant2(), 33) * MixConstant1();
        }
        
        /// <summary>
        /// State1 is updated first and its new value is added into State2, so swapping the order of
        /// the two halves changes the hash.
        /// </summary>
        internal void ProcessBlock(ulong k1, ulong k2)
        {
            State1 = State1 ^ MixFirst(k1);
            State1 = IntHelpers.RotateLeft(State1, 27);
            State1 = State1 + State2;
            State1 = State1 * 5UL + 0x52dce729UL;
            State2 = State2 ^ MixSecond(k2);
            State2 = IntHelpers.RotateLeft(State2, 31);
            State2 = State2 + State1;
            State2 = State2 * 5UL + 0x38495ab5UL;
        }
        internal ulong FinalMix(ulong k)
        {
            ulong a = k ^ (k >> 33);
            ulong b = a * 0xff51afd7ed558ccdUL;
            ulong c = b ^ (b >> 33);
            ulong d = c * 0xc4ceb9fe1a85ec53UL;
            return d ^ (d >> 33);
        }
        /// <summary>
        /// Here len is 1 to 15, and the tail only XORs the mixed words into the state, without the
        /// rotate, add and multiply steps of a full block.
        /// </summary>
        internal void ProcessTail(byte[] bb, ulong len, int index)
        {
            ulong k1 = 0, k2 = 0;
            length += len;
            if (len > 8)
            {
                k2 = GetTailHigh(bb, (int)len, index, k2);
                k1 = BitConverter.ToUInt64(bb, index);
            }
            else if (len == 8)
            {
                k1 = BitConverter.ToUInt64(bb,index);
            }
            else if (len < 8)
            {
                k1 = GetTailLow(bb, (int)len, index, k1);
            }
            else throw new Exception(FormatStringSource.awh(-1288372009));
            State1 = State1 ^ (MixFirst(k1));
            State2 = State2 ^ (MixSecond(k2));
        }
        internal void ProcessData(byte[] bb)
        {
            State1 = seed;
            State2 = 0;
            int byteIndex = 0;
            int end, i;
            // Example: 37 bytes give nblocks 2 and tail_len 5, so bytes 0-31 go through
            // ProcessBlock, bytes 32-36 through ProcessTail, and length ends at 37.
            int nblocks = bb.Length / 16;
            var tail_len=(ulong)(bb.Length % 16);
            length = (ulong)nblocks * 16UL;
            i = 0;
            end = nblocks - 1;
            // With fewer than 16 bytes nblocks is 0 and end is -1, so the do-while is skipped
            // entirely.
            if (end >= i)
            {
                do
                {
                    var k1 = BitConverter.ToUInt64(bb, byteIndex);
                    byteIndex += 8;
                    var k2 = BitConverter.ToUInt64(bb, byteIndex);
                    byteIndex += 8;
                    ProcessBlock(k1, k2);
                    i = i + 1;
                }
                while (i != end + 1);
            }
            if (tail_len > 0) ProcessTail(bb, tail_len, byteIndex);
        }
    }
}
