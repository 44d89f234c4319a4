namespace Morph.Server.BusinessLogic.Model.CompressedData
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Xml.Linq;

	/// <summary>
	/// Keeps a serialized XElement as Deflate bytes. Every read gives a fresh, detached element.
	/// </summary>
	public class CompressedXElement
	{
		private readonly byte[] _compressedData;

		/// <summary>
		/// Creates an instance of CompressedXElement from XElement instance.
		/// Performs compression automatically.
		/// </summary>
		/// <param name="element">Original data as XElement instance.</param>
		/// <exception cref="ArgumentNullException">The provided XElement is null.</exception>
		public CompressedXElement(XElement element)
		{
			if (element == null) throw new ArgumentNullException(nameof(element));

			using (var memoryStream = new MemoryStream())
			{
				// Closing the DeflateStream before ToArray is what writes the final compressed
				// block.
				using (var deflateStream = new DeflateStream(memoryStream, CompressionMode.Compress))
				{
					element.Save(deflateStream);
				}

				this._compressedData = memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Returns a raw XElement representation of the data.
		/// Performs decompression each time the method called.
		/// </summary>
		/// <returns>Original XElement instance.</returns>
		public XElement AsXElement()
		{
			using(var memoryStream = new MemoryStream())
			{
				using (var compressedStream = new MemoryStream(this._compressedData))
				using (var decompressedStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
				{
					decompressedStream.CopyTo(memoryStream);
				}

				// Rewinding is required here because XElement.Load reads from the current
				// position.
				memoryStream.Seek(0, SeekOrigin.Begin);
				return XElement.Load(memoryStream);
			}
		}
	}
}
