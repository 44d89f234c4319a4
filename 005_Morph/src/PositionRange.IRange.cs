/// <summary>
/// The range members under the names IRange gives them: rows are the slots, columns the offsets.
/// </summary>
internal sealed partial class PositionRange
{
	bool IRange.IsFinite() => IsValid();

	int IRange.StartRow() => StartSlotValue();

	int IRange.RowSpan() => CountSlots();

	ulong IRange.ColumnSpan() => CountOffsets();

	IRange IRange.ToFromOrigin() => TrimStart();

	IRange IRange.ExtendEndColumn(uint columns) => AdvanceStart(columns);

	IRange IRange.ClampEndColumn() => ClampOffsets();
}
