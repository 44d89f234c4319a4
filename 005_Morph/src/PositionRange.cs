/*
 * Stores a rectangle as an inclusive start and end column slot (byte) and row offset, where the
 * start offset is a ulong wider than the uint end offset. Create turns a DimensionsRecord with
 * exclusive last row and column into inclusive bounds. The other operations return new ranges,
 * which may be inverted since nothing checks the order.
 */
using Morph.CSContracts.Util;
using System;


/// <summary>
/// A range between a start and an end column slot and a start and an end row offset, bounds included.
/// </summary>
internal sealed partial class PositionRange: IRange {
	private byte startSlot;
	private byte endSlot;
	/// <summary>
	/// Being wider than endOffset, the start can hold 4294967296, one past any end offset, which
	/// AdvanceStart and ClampOffsets use as a cap.
	/// </summary>
	private ulong startOffset;
	private uint endOffset;
	

	public PositionRange(
		byte startSlot,
		ulong startOffset,
		byte endSlot,
		uint endOffset) {
		SetStartOffset(startOffset);
		SetEndOffset(endOffset);
		SetStartSlot(startSlot);
		SetEndSlot(endSlot);
	}
	public byte GetStartSlot() {
		return this.startSlot;
	}
	private void SetStartSlot(
		byte value) {
		this.startSlot = value;
	}
	public byte GetEndSlot() {
		return this.endSlot;
	}
	private void SetEndSlot(
		byte value) {
		this.endSlot = value;
	}
	public ulong GetStartOffset() {
		return this.startOffset;
	}
	private void SetStartOffset(
		ulong value) {
		this.startOffset = value;
	}
	public uint GetEndOffset() {
		return this.endOffset;
	}
	private void SetEndOffset(
		uint value) {
		this.endOffset = value;
	}
	public int SlotSpan() {
		return GetEndSlot() - GetStartSlot() + 1;
	}
	/// <summary>
	/// The subtraction is unsigned, so an inverted range wraps: start 10 with end 8 gives
	/// ulong.MaxValue, while start 9 with end 8 gives 0.
	/// </summary>
	public ulong OffsetSpan() {
		return GetEndOffset() - GetStartOffset() + 1ul;
	}
	/// <summary>
	/// Last row and column are treated as exclusive: last row 10 becomes end offset 9 and last
	/// column 256 becomes slot 255. A last value of 0 stays 0, giving the same bound as a last
	/// value of 1.
	/// </summary>
	public static PositionRange Create(
		DimensionsRecord dimensions) {
		if (false == NumberUtil.IsBetween<int>(dimensions.GetFirstRow(), 0, ushort.MaxValue, true, true)) {
			throw new ArgumentOutOfRangeException(string.Format("key start={0} has to be between {1} and {2}", dimensions.GetFirstRow(), 0, ushort.MaxValue));
		}
		if (false == NumberUtil.IsBetween<int>(dimensions.GetLastRow(), 0, 65536, true, true)) {
			throw new ArgumentOutOfRangeException(string.Format("key start={0} has to be between {1} and {2}", dimensions.GetLastRow(), 0, 65536));
		}
		if (false == NumberUtil.IsBetween<short>(dimensions.GetFirstColumn(), 0, 255, true, true)) {
			throw new ArgumentOutOfRangeException(string.Format("key start={0} has to be between {1} and {2}", dimensions.GetFirstColumn(), 0, 255));
		}
		if (false == NumberUtil.IsBetween<int>(dimensions.GetLastColumn(), 0, 256, true, true)) {
			throw new ArgumentOutOfRangeException(string.Format("key start={0} has to be between {1} and {2}", dimensions.GetLastColumn(), 0, 256));
		}
		byte firstSlot = (byte)dimensions.GetFirstColumn();
		System.Int64 firstOffset = dimensions.GetFirstRow();
		int lastColumn;
		if (dimensions.GetLastColumn() <= 0) {
			lastColumn = 0;
		} else {
			lastColumn = (dimensions.GetLastColumn() - 1);
		}
		byte lastSlot = (byte)lastColumn;
		int lastRow;
		if (dimensions.GetLastRow() <= 0) {
			lastRow = 0;
		} else {
			lastRow = dimensions.GetLastRow() - 1;
		}
		return new PositionRange(
			firstSlot,
			(ulong)firstOffset,
			lastSlot,
			(uint)lastRow);
	}
	public bool IsValid() {
		return true;
	}
	public bool IsInverted() {
		return GetStartSlot() > GetEndSlot()
				|| GetStartOffset() > GetEndOffset();
	}
	/// <summary>
	/// A slot above 255 can never match, because the slot bounds are bytes.
	/// </summary>
	public bool Contains(
		ushort slot,
		uint offset) {
		return GetStartSlot() <= slot
				&& GetEndSlot() >= slot
				&& GetStartOffset() <= offset
				&& GetEndOffset() >= offset;
	}
	public int CountSlots() {
		return SlotSpan();
	}
	public ulong CountOffsets() {
		return OffsetSpan();
	}
	

	public int StartSlotValue() {
		return GetStartSlot();
	}
	

	public IRange TrimStart() {
		return new PositionRange(
			0,
			0ul,
			GetEndSlot(),
			GetEndOffset());
	}
	/// <summary>
	/// The sum is computed in ulong and capped, so start 4294967290 plus 10 becomes 4294967296,
	/// which exceeds every end offset.
	/// </summary>
	public IRange AdvanceStart(
		uint count) {
		System.UInt64 start = GetStartOffset() + count;
		if (start > uint.MaxValue) {
			start = 4294967296ul;
		}
		return new PositionRange(
			GetStartSlot(),
			start,
			GetEndSlot(),
			GetEndOffset());
	}
	public IRange ClampOffsets() {
		ulong start = GetStartOffset();
		uint end = 0;
		if (GetStartOffset() > (uint.MaxValue)) {
			start = 4294967296ul;
			end = uint.MaxValue;
		} else {
			// Start 5 with end 9 gives end 5, and start 5 with end 3 gives end 4. Start 0 always
			// takes this first branch.
			if (GetStartOffset() <= GetEndOffset()) {
				end = System.Convert.ToUInt32(GetStartOffset());
			} else {
				// Start is at most uint.MaxValue here, so start minus 1 always fits in a uint.
				end = System.Convert.ToUInt32(GetStartOffset() - 1ul);
			}
		}
		return new PositionRange(
			GetStartSlot(),
			start,
			GetEndSlot(),
			end);
	}
	public IRange Clone() {
		return new PositionRange(
			GetStartSlot(),
			GetStartOffset(),
			GetEndSlot(),
			GetEndOffset());
	}
}
