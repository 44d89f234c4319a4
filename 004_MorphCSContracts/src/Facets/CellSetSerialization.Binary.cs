using System;
using System.IO;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets
{
	public static partial class CellSetSerialization
	{
		/// <summary>
		/// Name of the attribute that tells the format of a saved cell set; left out for the Cells format.
		/// </summary>
		public const string SerializationFormatAttributeName = "SerializationFormat";

		/// <summary>
		/// Writes one cell of the binary format: its tag byte, then its value (none for Nothing).
		/// </summary>
		internal static void WriteCell(this BinaryWriter writer, Cell cell)
		{
			writer.Write((byte)cell.Tag);
			switch (cell)
			{
				case Cell.Text t:
					writer.Write(t.Item);
					break;
				case Cell.Number n:
					writer.Write(n.Item);
					break;
				case Cell.Boolean b:
					writer.Write(b.Item);
					break;
				case Cell.Error e:
					writer.Write(e.Item);
					break;
			}
		}

		/// <summary>
		/// Reads one cell written by WriteCell. An unknown tag throws, as the rest of the data can't be read then.
		/// </summary>
		internal static Cell ReadCell(this BinaryReader reader)
		{
			int tag = reader.ReadByte();
			switch (tag)
			{
				case Cell.Tags.Text:
					return Cell.NewText(reader.ReadString());
				case Cell.Tags.Number:
					return Cell.NewNumber(reader.ReadDecimal());
				case Cell.Tags.Boolean:
					return Cell.NewBoolean(reader.ReadBoolean());
				case Cell.Tags.Error:
					return Cell.NewError(reader.ReadString());
				case Cell.Tags.Nothing:
					return Cell.Nothing;
				default:
					throw new InvalidDataException("Unknown cell tag " + tag);
			}
		}
	}
}
