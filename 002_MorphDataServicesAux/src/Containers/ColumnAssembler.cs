using Morph.FSContracts;

namespace Morph.DataServices.Aux.Containers;

/// <summary>
/// Appends values to a column builder one row at a time. It stands over a ProtoColumn: any
/// ProtoColumn converts to an assembler over it, and an assembler converts back to the column it
/// fills, so builders created as ProtoColumn and the ones created here are filled the same way.
/// </summary>
public sealed class ColumnAssembler
{
    private readonly ProtoColumn column;

    /// <summary>An assembler over a new column of this name.</summary>
    public ColumnAssembler(string name)
        : this(new ProtoColumn(name))
    {
    }

    private ColumnAssembler(ProtoColumn column)
    {
        this.column = column;
    }

    /// <summary>Rows added so far.</summary>
    public int Length => column.Length;

    public void Add(Cell cell) => column.Add(cell);

    /// <summary>A Text cell; null adds Nothing.</summary>
    public void Add(string value) => column.Add(value);

    public void Add(decimal value) => column.Add(value);

    public void Add(long value) => column.Add(value);

    public void Add(bool value) => column.Add(value);

    /// <summary>A Boolean cell; null adds Nothing.</summary>
    public void Add(bool? value)
    {
        if (value.HasValue) column.Add(value.Value); else column.AddNothing();
    }

    public void AddError(string message) => column.AddError(message);

    public void AddNothing() => column.AddNothing();

    /// <summary>Adds count rows of Nothing, to line the column up with longer ones.</summary>
    public void Offset(int count) => column.Offset(count);

    /// <summary>Adds the last row's value count times more.</summary>
    public void RepeatLastValue(int count) => column.RepeatLastValue(count);

    public static implicit operator ColumnAssembler(ProtoColumn column) => column == null ? null : new ColumnAssembler(column);

    public static implicit operator ProtoColumn(ColumnAssembler assembler) => assembler?.column;
}
