/*
 * Holds one column's display state: its name, selected and missing flags, an optional Power BI
 * column type and an order number, all set by the constructor and changeable afterwards.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.PowerBi;

internal sealed class ColumnItem
{
	private string _columnName = string.Empty;
	private bool _isSelected;
	private bool _isMissing;
	/// <summary>
	/// Null means no column type is assigned.
	/// </summary>
	private PowerBiColumnType? _columnType;
	private int _columnOrder;

	public ColumnItem(string columnName, bool isSelected, bool isMissing, PowerBiColumnType? columnType, int columnOrder)
	{
		ColumnName = columnName;
		IsSelected = isSelected;
		IsMissing = isMissing;
		SetPowerBiColumnType(columnType);
		SetColumnOrder(columnOrder);
	}

	public string ColumnName
	{
		get { return _columnName; }
		set { _columnName = value; }
	}

	public bool IsSelected
	{
		get { return _isSelected; }
		set { _isSelected = value; }
	}

	public bool IsMissing
	{
		get { return _isMissing; }
		set { _isMissing = value; }
	}

	public PowerBiColumnType? GetPowerBiColumnType()
	{
		return _columnType;
	}

	public void SetPowerBiColumnType(PowerBiColumnType? value)
	{
		_columnType = value;
	}

	public int GetColumnOrder()
	{
		return _columnOrder;
	}

	public void SetColumnOrder(int value)
	{
		_columnOrder = value;
	}

	/// <summary>
	/// Recomputed at each read from ColumnName and IsMissing through ContractsUtil.FormatAsMissing,
	/// so it follows changes to either property.
	/// </summary>
	public string DisplayColumnName => ContractsUtil.FormatAsMissing(ColumnName, IsMissing);

	/// <summary>
	/// Returns the plain name without the missing formatting that DisplayColumnName applies.
	/// </summary>
	public override string ToString()
	{
		return ColumnName;
	}
}
