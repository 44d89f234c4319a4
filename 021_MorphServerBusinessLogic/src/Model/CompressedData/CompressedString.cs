namespace Morph.Server.BusinessLogic.Model.CompressedData
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Text;

	/// <summary>
	/// Keeps a string as raw Deflate bytes, with no header or length prefix. Each read decompresses
	/// those bytes again.
	/// </summary>
	public class CompressedString
	{
		private readonly byte[] _compressedData;

		/// <summary>
		/// Creates an instance of CompressedString from string.
		/// Performs compression automatically.
		/// </summary>
		/// <param name="str">Original data as string.</param>
		/// <exception cref="ArgumentNullException">The provided string is null.</exception>
		public CompressedString(string str)
		{
			// Null is rejected, but an empty string is allowed and round-trips to an empty string.
			if (str == null) throw new ArgumentNullException(nameof(str));

			var data = Encoding.UTF8.GetBytes(str);

			using var memoryStream = new MemoryStream();

			// Disposing the DeflateStream flushes the last compressed block. Reading memoryStream
			// before that leaves the data truncated.
			using (var compressedStream = new DeflateStream(memoryStream, CompressionMode.Compress))
			{
				compressedStream.Write(data, 0, data.Length);
			}

			this._compressedData = memoryStream.ToArray();
		}

		/// <summary>
		/// Returns a raw string representation of the data.
		/// Performs decompression each time the method called.
		/// </summary>
		/// <returns>Original (uncompressed) string.</returns>
		public string AsRawString()
		{
			// A new output buffer is made per call, so repeated reads cost a full decompression
			// each time.
			using(var memoryStream = new MemoryStream())
			{
				using (var compressedStream = new MemoryStream(this._compressedData))
				using (var decompressedStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
				{
					decompressedStream.CopyTo(memoryStream);
				}

				memoryStream.Seek(0, SeekOrigin.Begin);
				// ToArray copies the whole buffer whatever the position, so the preceding Seek
				// does not affect the result.
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}
	}
}
