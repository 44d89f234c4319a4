/*
 * Computes a 128-bit MurmurHash3 (x64) of a byte array or of a string's UTF-16 bytes, and returns
 * it as Base64. All state lives in instance fields: hash_x64_128 resets them, mixes each 16-byte
 * block, then folds in the tail. The Hash getter finalizes that state, so one instance handles one
 * input at a time.
 */
using System;
using System.Text;

namespace Morph.CSContracts.Util
{
  [Obsolete("Use Morph.DataServices.MurMurHash3")]
  public class MurMurHash3
  {
    public static ulong READ_SIZE = 16;

    private static ulong c1 = 0x87c37b91114253d5L;
    private static ulong c2 = 0x4cf5ad432745937fL;

    private ulong length;
    private uint seed; // if want to start with a seed, create a constructor
    private ulong h1;
    private ulong h2;

    /// <summary>
    /// Mixes one 16-byte block into h1 and h2. h2 is updated using the new h1, so the two halves
    /// must be processed in this order.
    /// </summary>
    private void bmix64(ulong k1, ulong k2)
    {
      h1 ^= mixkey1(k1);

      h1 = BitUtil.RotateLeft_64(h1, 27);
      h1 += h2;
      h1 = h1 * 5 + 0x52dce729;

      h2 ^= mixkey2(k2);

      h2 = BitUtil.RotateLeft_64(h2, 31);
      h2 += h1;
      h2 = h2 * 5 + 0x38495ab5;
    }

    private static ulong mixkey1(ulong k1)
    {
      k1 *= c1;
      k1 = BitUtil.RotateLeft_64(k1, 31);
      k1 *= c2;
      return k1;
    }

    private static ulong mixkey2(ulong k2)
    {
      k2 *= c2;
      k2 = BitUtil.RotateLeft_64(k2, 33);
      k2 *= c1;
      return k2;
    }

    private static ulong fmix(ulong k)
    {
      k ^= k >> 33;
      k *= 0xff51afd7ed558ccdL;
      k ^= k >> 33;
      k *= 0xc4ceb9fe1a85ec53L;
      k ^= k >> 33;

      return k;
    }

    public string ComputeHash(string s){
        // UnicodeEncoding gives two bytes per character, so "ab" hashes 4 bytes, all of which end
        // up in the tail.
        Byte[] bb = new  UnicodeEncoding().GetBytes(s);
        return ComputeHash(bb);
    }

    public string ComputeHash(byte[] bb)
    {
      hash_x64_128(bb);
      // Sixteen hash bytes encode to 24 Base64 characters, the last two being "==" padding.
      // Keeping 22 removes that padding.
      return Convert.ToBase64String(Hash, 0, Hash.Length).Substring(0, 22);
    }

    private void hash_x64_128(byte[] key)
    {
      // set variables
      h1 = seed;
      h2 = 0;
      length = 0;

      int offset = 0;
      ulong remainder = (ulong)key.Length;
      // A key with fewer than 16 bytes skips the loop and goes entirely to tail.
      while (remainder >= READ_SIZE)
      {
        ulong k1 = BitUtil.GetUInt64(key, offset);
        offset += 8;
        ulong k2 = BitUtil.GetUInt64(key, offset);
        offset += 8;

        length += READ_SIZE;
        remainder -= READ_SIZE;
        
        bmix64(k1,k2);
      }
      if ( remainder > 0)
      { 
        tail(key, remainder, offset);
      }
    }

    /// <summary>
    /// size is between 1 and 15 when called from hash_x64_128, so the default branch is never
    /// reached from there. For 5 bytes, the switch enters at case 4 and falls through to 0, filling
    /// k1 bytes 0 to 4.
    /// </summary>
    private void tail(byte[] tail, ulong size, int offset)
    {
      ulong k1 = 0;
      ulong k2 = 0;

      length += size;

      // Bytes at offset 8 and above go into k2. Lengths from 9 to 15 then drop through to case 7,
      // which takes the first eight bytes as one word using BitUtil.GetUInt64.
      switch (size - 1)
      {
        case 14:
          k2 ^= ((ulong)tail[offset + 14]) << 48;
          goto case 13;
        case 13:
          k2 ^= ((ulong)tail[offset + 13]) << 40;
          goto case 12;
        case 12:
          k2 ^= ((ulong)tail[offset + 12]) << 32;
          goto case 11;
        case 11:
          k2 ^= ((ulong)tail[offset + 11]) << 24;
          goto case 10;
        case 10:
          k2 ^= ((ulong)tail[offset + 10]) << 16;
          goto case 9;
        case 9:
          k2 ^= ((ulong)tail[offset + 9]) << 8;
          goto case 8;
        case 8:
          k2 ^= ((ulong)tail[offset + 8]) << 0;
          goto case 7;
        case 7:
          k1 ^= BitUtil.GetUInt64(tail, offset); // think endianness may cause problem here
          break;
        case 6:
          k1 ^= ((ulong)tail[offset + 6]) << 48;
          goto case 5;
        case 5:
          k1 ^= ((ulong)tail[offset + 5]) << 40;
          goto case 4;
        case 4:
          k1 ^= ((ulong)tail[offset + 4]) << 32;
          goto case 3;
        case 3:
          k1 ^= ((ulong)tail[offset + 3]) << 24;
          goto case 2;
        case 2:
          k1 ^= ((ulong)tail[offset + 2]) << 16;
          goto case 1;
        case 1:
          k1 ^= ((ulong)tail[offset + 1]) << 8;
          goto case 0;
        case 0:
          k1 ^= ((ulong)tail[offset + 0]) << 0;
          break;
        
        default:
          throw new Exception("string length invalid");
      }
      // When k2 is 0, mixkey2 also returns 0, so h2 is unchanged for tails of 8 bytes or fewer.
      h1 ^= mixkey1(k1);
      h2 ^= mixkey2(k2); 
    }

    public byte[] Hash
    {
      get
      {
        // The getter changes h1 and h2 in place. Read it only once after each hash_x64_128 call,
        // because a second read finalizes again and returns a different value.
        h1 ^= length;
        h2 ^= length;
        h1 += h2;
        h2 += h1;
        h1 = fmix(h1);
        h2 = fmix(h2);
        h1 += h2;
        h2 += h1;
        byte[] hash = new byte[READ_SIZE];
        // h1 fills bytes 0 to 7 and h2 fills bytes 8 to 15, each in BitConverter's platform byte
        // order.
        Array.Copy(BitConverter.GetBytes(h1), 0, hash, 0, 8);
        Array.Copy(BitConverter.GetBytes(h2), 0, hash, 8, 8);
        return hash;
      }
    }
  }
}
