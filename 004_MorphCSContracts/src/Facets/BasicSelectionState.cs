using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public class BasicSelectionState : ISerializableSelectionState
{
	/// <summary>
	/// If the number of selected cells exceeds this number, the serialization format will be CellSetSerializationFormat.BinaryLZ4, instead of CellSetSerializationFormat.Cells
	/// </summary>
	public const int BinarySerializationMinCount = 1_000;

	private HashSet<Cell> _selectedCells;

	public BasicSelectionState() { }
	public HashSet<Cell> SelectedCells
	{
		get { return _selectedCells; }
		set { _selectedCells = value; }
	}
	public void Read(XElement parent)
	{
		// A missing element reads as an empty set with the cell comparer, so SelectedCells is
		// never null after Read.
		var data = parent.Element(/*>lit*/nameof(SelectedCells)/*lit<*/);
		if(data != null)
		{
			SelectedCells = CellSetSerialization.ReadCellData(data);
		}
		else
		{
			SelectedCells = new HashSet<Cell>(CellEqualityComparer.Instance);
		}
	}
	public XElement Save()
	{
		// A null or empty set writes nothing; 1,000 or more cells use the LZ4 binary format, fewer
		// use one element per cell.
		if (SelectedCells != null && SelectedCells.Count > 0)
		{
			var fmt = BinarySerializationMinCount > SelectedCells.Count ? CellSetSerializationFormat.Cells : CellSetSerializationFormat.BinaryLZ4;
			return CellSetSerialization.CreateCellData(/*>lit*/nameof(SelectedCells)/*lit<*/, SelectedCells, fmt);
		}
		else return null;
	}
}
