namespace Morph.Server.BusinessLogic.Model.CompressedData
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Xml.Linq;

	/// <summary>
	/// Keeps a serialized XDocument as Deflate bytes. Each read parses a new document, so edits to
	/// a returned document are not stored back.
	/// </summary>
	public class CompressedXDocument
	{
		private readonly byte[] _compressedData;

		/// <summary>
		/// Creates an instance of CompressedXDocument from XDocument instance.
		/// Performs compression automatically.
		/// </summary>
		/// <param name="element">Original data as XDocument instance.</param>
		/// <exception cref="ArgumentNullException">The provided XDocument is null.</exception>
		public CompressedXDocument(XDocument element)
		{
			if (element == null) throw new ArgumentNullException(nameof(element));

			using (var memoryStream = new MemoryStream())
			{
				// The document is saved straight into the compressor. The inner using must close
				// before ToArray so that the final block is written.
				using (var deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
				{
					element.Save(deflateStream);
				}

				this._compressedData = memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Returns a raw XDocument representation of the data.
		/// Performs decompression each time the method called.
		/// </summary>
		/// <returns>Original XDocument instance.</returns>
		public XDocument AsXDocument()
		{
			using(var memoryStream = new MemoryStream())
			{
				using (var compressedStream = new MemoryStream(this._compressedData))
				using (var decompressedStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
				{
					decompressedStream.CopyTo(memoryStream);
				}

				// Rewinding is required here because XDocument.Load reads from the current
				// position.
				memoryStream.Seek(0, SeekOrigin.Begin);
				return XDocument.Load(memoryStream);
			}
		}
	}
}
