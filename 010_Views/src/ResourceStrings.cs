/*
 * Resolves integer ids to strings and caches each result in a concurrent dictionary. On a miss,
 * Decrypt reads an embedded manifest resource through a small little-endian reader, which is set
 * up once under a lock. It seeks to a position computed from the id and a seed, then reads a key,
 * a header and the entry's bytes. Those bytes are unmasked, optionally decompressed and turned
 * into one-byte or two-byte characters. Some entries redirect to another id. After enough entries
 * are cached, the reader and key material are released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStrings
{
	/// <summary>
	/// Cache of resolved texts by id; the same object is also the lock that guards all reader setup
	/// and stream reads.
	/// </summary>
	private static ConcurrentDictionary<int, string> strings;

	/// <summary>
	/// Used only when there is no shared key. A value of -1 means each entry stores its own key
	/// length before its data.
	/// </summary>
	private static short fixedKeyLength;

	private static LoadFlags flags;

	/// <summary>
	/// The executing assembly's public key token, or null when the name yields none; when set, it
	/// is mixed into the unmasked bytes.
	/// </summary>
	private static byte[] publicKeyToken;

	private static int seed;

	private static int initialSeed;

	/// <summary>
	/// When set, it is one key used for every entry, and per-entry key lengths are not read.
	/// </summary>
	private static byte[] sharedKey;

	private static ResourceReader2 reader;

	private static int state;

	/// <summary>
	/// Creates the empty cache and sets the Enabled flag, which setup checks later. It also adds to
	/// initialSeed, which the first setup reads once and then zeroes.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int second;
		int first = -47136932;
		second = 1824524018 + first;
		ResourceStrings.strings = new ConcurrentDictionary<int, string>();
		ResourceStrings.flags |= LoadFlags.Enabled;
		ResourceStrings.initialSeed += -~-~~-(-~~(241271932 ^ first ^ second));
	}

	/// <summary>
	/// Returns the cached text when present, otherwise decodes the entry with caching requested;
	/// two threads missing the same id at once both decode it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string ResolveString(int id)
	{
		string text;
		if (ResourceStrings.strings.TryGetValue(id, out text))
		{
			return text;
		}
		return ResourceStrings.Decrypt(id, true);
	}

	/// <summary>
	/// Works in two phases. Under the lock it prepares the reader on first use, seeks to the entry
	/// and reads the key, header and data bytes. After the lock it unmasks, decompresses and
	/// decodes those bytes, then caches the text unless the header says not to.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string Decrypt(int id, bool cacheResult)
	{
		int mixA = 540130840;
		int mixB = -1876118301 + mixA;
		int seedValue;
		int length;
		int header;
		int expected;
		int current;
		int check;
		byte[] key;
		byte[] data;
		byte[] token;
		string text;
		bool redirected = false;
		// The loop repeats only after a redirect entry; on each later pass the cache is checked
		// first, so a target that is already resolved is returned without reading.
		while (true)
		{
			if (redirected && ResourceStrings.strings.TryGetValue(id, out text))
			{
				return text;
			}
			lock (ResourceStrings.strings)
			{
				// First use opens the resource stream, reads the key header, captures the public
				// key token and derives the seed used to position every later read. All of this is
				// kept in static fields, so later calls take the else branch.
				if (ResourceStrings.reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					ResourceStrings.state |= (mixA ^ -1874412699) - mixB;
					StringBuilder resourceName = new StringBuilder();
					int chunk = mixA + -923637131 ^ mixB;
					resourceName.Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24))
						.Append((char)(byte)chunk);
					chunk = (-671414196 ^ mixA) - mixB;
					resourceName.Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8));
					chunk = 1881456010 - mixA + mixB;
					resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 16));
					Stream stream = assembly.GetManifestResourceStream(resourceName.ToString());
					ResourceStrings.reader = new ResourceReader2(stream);
					short keyLength = (short)(ResourceStrings.reader.ReadInt16() ^ -~~-(-~-~~(1871733434 ^ mixA ^ mixB)));
					// A zero key length means entries have no shared key; a second value then
					// gives the per-entry key length instead.
					if (keyLength == 0)
					{
						ResourceStrings.fixedKeyLength = (short)(ResourceStrings.reader.ReadInt16() ^ -~-~~-~-~-~(-1876114732 + mixA - mixB));
					}
					else
					{
						ResourceStrings.sharedKey = ResourceStrings.reader.ReadBytes(keyLength);
					}
					ResourceStrings.publicKeyToken = ResourceStrings.GetPublicKeyToken(ResourceStrings.GetAssemblyName(assembly));
					seedValue = ResourceStrings.initialSeed;
					seedValue ^= -1216838707 - mixA ^ mixB;
					// initialSeed is consumed here and reset to zero, so the seed derived now is
					// kept in the seed field for later calls.
					ResourceStrings.initialSeed = 0;
					int scrambled = 193030646 + mixA + mixB ^ seedValue;
					int accumulator = (-795851328 - mixA - mixB) * scrambled % (823598298 + mixA + mixB);
					int step = (-1871721112 ^ mixA) - mixB;
					IIterator<int> iterator = ((FilterableList<int>)new SequenceSource.MaskedSequence(795856621 + mixA ^ mixB)
					{
						Offset = accumulator
					}).GetEnumerator();
					try
					{
						// Each value from the iterator is folded into accumulator, which is later
						// added to the seed; Refresh in the finally block runs even if iteration
						// throws.
						while (iterator.IsValid())
						{
							int item = iterator.GetValue();
							accumulator ^= item - step;
							step -= accumulator + 3 >> 8;
						}
					}
					finally
					{
						if (iterator != null)
						{
							iterator.Refresh();
						}
					}
					seedValue ^= (mixA ^ -1873223115) - mixB + -~~-~-(-~-~~(mixA + 795856315 + mixB));
					seedValue ^= -~-~-~~-~(387840800 - mixA - mixB);
					seedValue += accumulator;
					ResourceStrings.state = ResourceStrings.state & (mixA ^ 2140156527) + mixB ^ (-795859305 - mixA ^ mixB);
					ResourceStrings.seed = seedValue;
					if ((ResourceStrings.flags & LoadFlags.Enabled) == 0)
					{
						ResourceStrings.state = -795830439 - mixA ^ mixB;
					}
				}
				else
				{
					seedValue = ResourceStrings.seed;
				}
				// When setup left state at one particular value, a fixed three-character text is
				// returned without reading any entry.
				if (ResourceStrings.state == (-1871798099 ^ mixA) - mixB)
				{
					char[] placeholder = new char[3];
					placeholder[0] = (char)(mixA + 795856709 + mixB);
					placeholder[1] = '0';
					placeholder[2] = (char)(-795856709 - mixA ^ mixB);
					return new string(placeholder);
				}
				// The stream position comes from the id mixed with the seed, so each id maps to
				// its own offset in the resource.
				int offset = id ^ mixA + -1749457745 + mixB ^ seedValue;
				offset ^= 508258177 - mixA ^ mixB;
				ResourceStrings.reader.GetStream().Position = offset;
				if (ResourceStrings.sharedKey != null)
				{
					key = ResourceStrings.sharedKey;
				}
				else
				{
					short entryKeyLength;
					if (ResourceStrings.fixedKeyLength == -1)
					{
						entryKeyLength = (short)(ResourceStrings.reader.ReadInt16() ^ (-1871753476 ^ mixA) - mixB ^ offset);
					}
					else
					{
						entryKeyLength = ResourceStrings.fixedKeyLength;
					}
					if (entryKeyLength == 0)
					{
						key = null;
					}
					else
					{
						key = ResourceStrings.reader.ReadBytes(entryKeyLength);
						// Each per-entry key byte is mixed with one byte of the seed, chosen by i
						// mod 4; for example, i = 5 shifts by (3 & 5) << 3 = 8, which selects the
						// seed's second byte.
						for (int i = 0; i != key.Length; i = 1 + i)
						{
							key[i] ^= (byte)(ResourceStrings.seed >> ((3 & i) << 3));
						}
					}
				}
				length = ResourceStrings.reader.ReadInt32() ^ offset ^ -~-~-~~-~-~(638553015 - mixA ^ mixB) ^ seedValue;
				// One special length value marks a redirect: the next four bytes, put back into
				// order, give a new id, and the loop starts again with it.
				if (length == 795856619 + mixA + mixB)
				{
					byte[] target = ResourceStrings.reader.ReadBytes(4);
					id = 441708671 - mixA ^ mixB ^ seedValue;
					id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
					redirected = true;
					continue;
				}
				expected = mixA + -1874510487 - mixB;
				current = ResourceStrings.state;
				check = current - 12;
				header = length;
				// The masked part of the header becomes the byte count; other bits of the same
				// header are tested after the lock as flags.
				length &= (mixA ^ 2140156700) + mixB;
				data = ResourceStrings.reader.ReadBytes(length);
				token = ResourceStrings.publicKeyToken;
				break;
			}
		}
		bool isSingleByte = (header & 1351627027 - mixA - mixB) != 0;
		bool isCompressed = (header & mixA + 1332727533 + mixB) != 0;
		bool skipCache = (header & (mixA ^ -797979421 ^ mixB)) != 0;
		// Unmasking reads key bytes 0, 1 and 2, so the key here must have at least three bytes.
		byte keyByte = key[1];
		int count = data.Length;
		byte previous = (byte)(11 + count ^ 7 + keyByte);
		uint generator = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
		ushort mask = 0;
		// Each output byte XORs the stored byte with key byte 1, with the previous stored byte
		// plus 3, and with one byte from a linear congruential generator. The generator advances
		// on every second byte and hands out the two bytes of its high 16 bits, low byte first.
		for (int i = 0; i < count; i++)
		{
			if ((1 & i) == 0)
			{
				generator = generator * (uint)(mixA + -1875904288 - mixB) + (uint)(-794121648 - mixA ^ mixB);
				mask = (ushort)(generator >> 16);
			}
			byte maskByte = (byte)mask;
			mask >>= 8;
			byte encrypted = data[i];
			data[i] = (byte)(keyByte ^ encrypted ^ previous + 3 ^ maskByte);
			previous = encrypted;
		}
		// When state matches the expected value, this runs only if a token exists; each byte is
		// then XORed with one of the token's eight bytes, rotated left by three bits.
		if (token != null != !(expected == current))
		{
			for (int i = 0; i < length; i++)
			{
				byte tokenByte = token[7 & i];
				tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
				data[i] = (byte)(data[i] ^ tokenByte);
			}
		}
		byte[] plain;
		int size;
		if (!isCompressed)
		{
			plain = data;
			size = length;
		}
		else
		{
			// Compressed data begins with a four-byte output size in a shuffled byte order; the
			// compressed stream itself starts at offset 4.
			size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
			plain = new byte[size];
			ResourceStrings.Decompress(data, 4, plain);
		}
		// One-byte entries widen each byte to a char. Otherwise, byte pairs form little-endian
		// UTF-16 units, so a size of 6 yields 3 chars.
		if (isSingleByte && check == expected - 12)
		{
			char[] chars = new char[size];
			for (int i = 0; i < size; i++)
			{
				chars[i] = (char)plain[i];
			}
			text = new string(chars);
		}
		else
		{
			char[] chars = new char[size / 2];
			int source = 0;
			int written = 0;
			while (source < size)
			{
				chars[written++] = (char)(plain[source] | plain[1 + source] << 8);
				source += 2;
			}
			text = new string(chars);
		}
		check += mixA + 795856748 + mixB + (3 & check) << 5;
		// When the state check fails, the text is replaced by a number computed from the id and
		// length and formatted with a one-character format string.
		if (check != expected - 12 + ((mixA ^ -1871721316 ^ mixB) + (expected - 12 & 3) << 5))
		{
			int number = id + length ^ mixA + 796793189 + mixB ^ check & (mixA ^ -1871722002 ^ mixB);
			StringBuilder format = new StringBuilder();
			int formatChar = 1876118389 - mixA + mixB;
			format.Append((char)(byte)formatChar);
			text = number.ToString(format.ToString());
		}
		// Cached texts are interned and stored under the final id, which is the redirect target
		// when a redirect happened. Once the cache reaches a set count, the reader and key
		// material are released under the lock.
		if (!skipCache & cacheResult)
		{
			text = string.Intern(text);
			ResourceStrings.strings[id] = text;
			if (ResourceStrings.strings.Count == mixA + -1876111284 - mixB)
			{
				lock (ResourceStrings.strings)
				{
					if (ResourceStrings.reader != null)
					{
						ResourceStrings.reader.Close();
						ResourceStrings.reader = null;
						ResourceStrings.sharedKey = null;
						ResourceStrings.publicKeyToken = null;
					}
				}
			}
		}
		return text;
	}

	/// <summary>
	/// Falls back to parsing FullName when GetName throws.
	/// </summary>
	private static AssemblyName GetAssemblyName(Assembly assembly)
	{
		try
		{
			return assembly.GetName();
		}
		catch
		{
			return new AssemblyName(assembly.FullName);
		}
	}

	/// <summary>
	/// An empty token is turned into null, so the rest of the code only tests for null.
	/// </summary>
	private static byte[] GetPublicKeyToken(AssemblyName name)
	{
		byte[] token = name.GetPublicKeyToken();
		if (token != null && token.Length == 0)
		{
			token = null;
		}
		return token;
	}

	/// <summary>
	/// Expands an LZ-style stream. Each flag byte controls the next eight items, lowest bit first.
	/// A set bit means a two-byte back-reference, a clear bit means one literal byte. For example,
	/// 0x08 0x05 gives count (8 &gt;&gt; 2) + 3 = 5 and distance 0x0805 &amp; 1023 = 5. Bytes are
	/// copied one at a time, so overlapping runs repeat. Decoding stops early if a reference points
	/// before the start of the output.
	/// </summary>
	private static void Decompress(byte[] source, int position, byte[] target)
	{
		int written = 0;
		int copyFrom;
		int flagBits = 0;
		int bit = 128;
		int total = target.Length;
		while (written < total)
		{
			if ((bit = bit << 1) == 256)
			{
				bit = 1;
				flagBits = source[position++];
			}
			if ((flagBits & bit) != 0)
			{
				int count = (source[position] >> 2) + 3;
				int distance = (source[position] << 8 | source[position + 1]) & 1023;
				position += 2;
				copyFrom = written - distance;
				if (copyFrom < 0)
				{
					return;
				}
				while ((count = count - 1) >= 0 && written < total)
				{
					target[written++] = target[copyFrom++];
				}
			}
			else
			{
				target[written++] = source[position++];
			}
		}
	}

	/// <summary>
	/// Reads little-endian 16-bit and 32-bit values through a four-byte buffer that is reused for
	/// every read.
	/// </summary>
	private sealed class ResourceReader2
	{
		private Stream stream;

		private byte[] buffer;

		public ResourceReader2(Stream stream)
		{
			this.stream = stream;
			buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return stream;
		}

		public short ReadInt16()
		{
			Fill(2);
			return (short)(buffer[0] | buffer[1] << 8);
		}

		public int ReadInt32()
		{
			Fill(4);
			return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
		}

		private static void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		/// <summary>
		/// Loops until count bytes are in the buffer, throwing EndOfStreamException if the stream
		/// ends first.
		/// </summary>
		private void Fill(int count)
		{
			int offset = 0;
			int read = 0;
			if (count == 1)
			{
				read = stream.ReadByte();
				if (read == -1)
				{
					ResourceReader2.ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
			}
			else
			{
				do
				{
					read = stream.Read(buffer, offset, count - offset);
					if (read == 0)
					{
						ResourceReader2.ThrowEndOfStream();
					}
					offset += read;
				}
				while (offset < count);
			}
		}

		/// <summary>
		/// The field is cleared before closing, so a second Close does nothing to the stream.
		/// </summary>
		public void Close()
		{
			Stream current = stream;
			stream = null;
			if (current != null)
			{
				current.Close();
			}
			buffer = null;
		}

		/// <summary>
		/// A negative count throws. A stream that ends early returns a shorter array instead of
		/// throwing.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int offset = 0;
			do
			{
				int read = stream.Read(result, offset, count);
				if (read == 0)
				{
					break;
				}
				offset += read;
				count -= read;
			}
			while (count > 0);
			if (offset != result.Length)
			{
				byte[] trimmed = new byte[offset];
				Buffer.BlockCopy(result, 0, trimmed, 0, offset);
				result = trimmed;
			}
			return result;
		}
	}
}
