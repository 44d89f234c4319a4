using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using K4os.Compression.LZ4.Streams;
using System.IO;

namespace Morph.CSContracts.Facets
{
	public static partial class CellSetSerialization
	{
		/// <summary>
		/// Creates an element with name [name] and attribute SerializationFormatAttributeName with value [as per XmlUtil.ToStringOrNA]
		///If the attributes serialization format is Cells then child elements are created, one per cell, containing row an column indexes
		///If the attributes serialization format is BinaryLZ4 cell data is encoded, compressed and base-64 encoded. This string then becomes the value of the returned element
		/// </summary>
		/// <param name="name"></param>
		/// <param name="cells"></param>
		/// <param name="fmt"></param>
		/// <returns></returns>
		public static XElement CreateCellData(string name, HashSet<Cell> cells, CellSetSerializationFormat fmt)
		{
			switch(fmt)
			{
				case CellSetSerializationFormat.Cells:
					var cs = new CellSet(cells);
					return cs.Save(name);
				case CellSetSerializationFormat.BinaryLZ4:
					return CreateCellDataBinaryLZ4(name, cells, CellSetSerializationMethod.LZ4);
				default:
					throw new NotImplementedException(/*>lit*/"Cell set serializion format"/*liz<*/);
			}
		}
		/// <summary>
		/// Reads cell data from element [cellData] which must be as per [CreateCellData]. cellData.Name is arbitrary. If the actual serializationformat is unknown and cannot be
		/// applied, a HashSet&lt;Cell&gt; will be returned of its .Count==0
		/// </summary>
		/// <param name="cellData"></param>
		/// <param name="ignoreUnknown"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public static HashSet<Cell> ReadCellData(XElement cellData, bool ignoreUnknown = true)
		{
			// A missing format attribute reads as Cells; the LZ4 writer adds the attribute only
			// for the binary format.
			var format = XmlUtil.GetXAttributeEnumValue(cellData, SerializationFormatAttributeName, CellSetSerializationFormat.Cells);
			switch(format)
			{
				case CellSetSerializationFormat.Cells:
					var cs = new HashSet<Cell>(CellEqualityComparer.Instance);
					foreach(var child in cellData.Elements(/*>lit*/"Cell"/*lit<*/))
					{
						cs.Add(CellSet.ReadCell(child));
					}
					return cs;
				case CellSetSerializationFormat.BinaryLZ4:
					return ReadCellDataBinaryLZ4(cellData, CellSetSerializationMethod.LZ4);
				default:
					// By default an unknown format yields an empty set instead of throwing.
					if(!ignoreUnknown) throw new ArgumentOutOfRangeException(nameof(format), /*>lit*/"Unknown cell set serialization format"/*lit<*/);
					return new HashSet<Cell>(CellEqualityComparer.Instance);
			}
		}
		//this version saves the cell data as a base-64 encoded string. (A binary element wouldn't work, as it is already a secondary structure and can't be preceded by actionXml within a parent element
		//Binary-serialization is AOT-compilable although deserialization via Deserialize<HashSet<Cell>> is not (as this requires reflection and Cell is a custom type), which is why deserialization
		//of binary cell data is done manually
		private static XElement CreateCellDataBinaryLZ4(string name, HashSet<Cell> cells, CellSetSerializationMethod? methodBitmask)
		{
			var ret = new XElement(name);
			// An empty set gives an element with no format attribute and no value, which reads
			// back as an empty set.
			if(cells.Count == 0) return ret;

			using MemoryStream outputStream = new MemoryStream(cells.Count * 24);
			using BinaryWriter writer = new BinaryWriter(outputStream);
			// The layout is a 32-bit count followed by each cell; the reader depends on this
			// order.
			writer.Write(cells.Count);
			foreach(var cell in cells)
			{
				writer.WriteCell(cell);
			}
			writer.Flush();

			outputStream.GetBuffer();
			var rawLength = (int)outputStream.Position;
			string str;
			switch(methodBitmask)
			{
				case CellSetSerializationMethod.LZ4:
					ret.AddEnumAttributeIfNotDefault(SerializationFormatAttributeName, CellSetSerializationFormat.BinaryLZ4, CellSetSerializationFormat.Cells);
					// Disposing the encoder before the base-64 step flushes the last LZ4 block;
					// the backing stream stays open so it can still be read.
					using(var outStream = new MemoryStream(rawLength))
					{
						// Write the bytes incrementally to the compression stream and leave the backing stream outStream open
						using(var compressStream = LZ4Stream.Encode(outStream, leaveOpen: true))
						{
							// Only the written bytes are compressed, not the whole backing buffer.
							compressStream.Write(outputStream.GetBuffer(), 0, (int)outputStream.Length);
						}
						//get base64-string out of the encoded cell data
						str = Convert.ToBase64String(outStream.GetBuffer(), 0, (int)outStream.Length);
					}
					ret.Value = str;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(CellSetSerializationMethod), /*>lit*/"Cell seralization method only supports LZ4"/*lit<*/);
			}
			return ret;
		}
		private static HashSet<Cell> ReadCellDataBinaryLZ4(XElement val, CellSetSerializationMethod? methodBitmask)
		{
			var ret = new HashSet<Cell>(CellEqualityComparer.Instance);
			if(val != null)
			{
				// The element text must be valid base-64, or FromBase64String throws a
				// FormatException.
				var data = Convert.FromBase64String(val.Value);
				switch(methodBitmask)
				{
					case CellSetSerializationMethod.LZ4:
						using(var inputStream = new MemoryStream(data))
						using(var decompressor = LZ4Stream.Decode(inputStream))
						{
							using var outputStream = new MemoryStream();
							decompressor.CopyTo(outputStream);

							data = outputStream.GetBuffer();
						}
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(CellSetSerializationMethod), /*>lit*/"Cell seralization method only supports LZ4"/*lit<*/);
				}

				using MemoryStream stream = new MemoryStream(data);
				using var reader = new BinaryReader(stream);
				var count = reader.ReadInt32();
				// Capacity is clamped between zero and the remaining byte count, so a negative or
				// huge count cannot force a large allocation; e.g. a count of 5,000,000 with 800
				// bytes left reserves 800.
				var capacity = (int)Math.Min(Math.Max(count, 0), stream.Length - stream.Position);
				ret = new HashSet<Cell>(capacity, CellEqualityComparer.Instance);
				// A negative count reads no cells; duplicate cells collapse in the set.
				for(var i = 0; i < count; i++)
				{
					var item = reader.ReadCell();
					ret.Add(item);
				}
			}
			return ret;
		}
	}
}
