/*
 * Holds the row and column bounds of a worksheet, parsed from a record payload. One constructor
 * wraps a record that was already read; the other creates a new record with type code 512.
 * WorksheetReader calls ReadBody on the first record of this kind and builds its worksheet range
 * from it.
 */
using System.IO;

/// <summary>
/// The dimensions record of a worksheet.
/// </summary>
internal sealed class DimensionsRecord : BiffRecord
{
    private int firstRow;

    private int lastRow;

    private short firstColumn;

    private short lastColumn;

    private short reserved;

    /// <summary>
    /// Wraps an existing record. The fields stay zero until ReadBody runs.
    /// </summary>
    public DimensionsRecord(BiffRecord record) : base(record)
    {
    }

    public DimensionsRecord()
    {
        this.SetTypeCode(512);
    }

    public int GetFirstRow()
    {
        return this.firstRow;
    }

    public void SetFirstRow(int value)
    {
        this.firstRow = value;
    }

    public int GetLastRow()
    {
        return this.lastRow;
    }

    public void SetLastRow(int value)
    {
        this.lastRow = value;
    }

    public short GetFirstColumn()
    {
        return this.firstColumn;
    }

    public void SetFirstColumn(short value)
    {
        this.firstColumn = value;
    }

    public short GetLastColumn()
    {
        return this.lastColumn;
    }

    public void SetLastColumn(short value)
    {
        this.lastColumn = value;
    }

    public short GetReserved()
    {
        return this.reserved;
    }

    public void SetReserved(short value)
    {
        this.reserved = value;
    }

    /// <summary>
    /// Reads the record body.
    /// </summary>
    public override void ReadBody()
    {
        // Reads the payload little-endian in this fixed order: first and last row as 32-bit
        // values, then first column, last column and reserved as 16-bit values. A payload shorter
        // than 14 bytes makes BinaryReader throw EndOfStreamException.
        using (var stream = new MemoryStream(this.GetPayload()))
        using (var reader = new BinaryReader(stream))
        {
            this.SetFirstRow(reader.ReadInt32());
            this.SetLastRow(reader.ReadInt32());
            this.SetFirstColumn(reader.ReadInt16());
            this.SetLastColumn(reader.ReadInt16());
            this.SetReserved(reader.ReadInt16());
        }
    }
}
