/// <summary>
/// Index record that also carries flags and an offset
/// </summary>
internal class ExtendedRecord : IndexRecord {

    private ushort flags;

    private ushort offset;

    public ExtendedRecord() {
    }

    /// <summary>
    /// Only the base record is copied; flags and offset stay 0 until set.
    /// </summary>
    public ExtendedRecord(BiffRecord record) : base(record) {
    }

    public ushort GetFlags() {
        return flags;
    }

    public void SetFlags(ushort flags) {
        this.flags = flags;
    }

    public ushort GetOffset() {
        return offset;
    }

    public void SetOffset(ushort offset) {
        this.offset = offset;
    }
}
