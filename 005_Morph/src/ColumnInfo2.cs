/// <summary>
/// Holds a column's record kind, width and caption behind plain getter and setter pairs; each field
/// keeps its default (zero width, null caption) until it is set.
/// </summary>
internal sealed class ColumnInfo2
{
    private RecordKind dataType;
    private double width;
    private string caption;

    public ColumnInfo2()
    {
    }

    public RecordKind GetDataType()
    {
        return dataType;
    }

    public void SetDataType(RecordKind value)
    {
        dataType = value;
    }

    public double GetWidth()
    {
        return width;
    }

    public void SetWidth(double value)
    {
        width = value;
    }

    public string GetCaption()
    {
        return caption;
    }

    public void SetCaption(string value)
    {
        caption = value;
    }
}
