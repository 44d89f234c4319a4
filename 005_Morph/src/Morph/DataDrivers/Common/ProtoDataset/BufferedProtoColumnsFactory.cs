using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataDrivers.Common.ProtoDataset;

/// <summary>
/// Makes <see cref="BufferedProtoColumn"/>s that share one processor, and turns them into the fields of a
/// dataset. The factory is disposed by the reader or column set that owns it, once its dataset is made.
/// </summary>
public sealed class BufferedProtoColumnsFactory : IDisposable
{
    private readonly BufferedProtoColumnProcessor processor;
    private bool disposed;

    private BufferedProtoColumnsFactory(BufferedProtoColumnProcessor processor)
    {
        this.processor = processor ?? throw new ArgumentNullException(nameof(processor));
    }

    /// <summary>Raw text values are kept as text.</summary>
    public static BufferedProtoColumnsFactory CreateWithDefaultProcessor() =>
        new BufferedProtoColumnsFactory(BufferedProtoColumnProcessor.CreateDefaultProcessor());

    /// <summary>Raw text values that read as numbers (culture, decimal separator) become numbers.</summary>
    public static BufferedProtoColumnsFactory CreateWithParseTextProcessor(System.Globalization.CultureInfo culture, char decimalSeparator) =>
        new BufferedProtoColumnsFactory(BufferedProtoColumnProcessor.CreateParseTextProcessor(culture, decimalSeparator));

    public BufferedProtoColumn CreateProtoColumn(string name) => CreateProtoColumn(name, new MetaColumn(name ?? string.Empty));

    public BufferedProtoColumn CreateProtoColumn(string name, MetaColumn metaColumn)
    {
        ThrowIfDisposed();
        return new BufferedProtoColumn(new ProtoColumn(name ?? string.Empty, metaColumn, FSharpOption<int>.None), processor);
    }

    public BufferedProtoColumn[] CreateProtoColumns(IEnumerable<string> columnNames)
    {
        if (columnNames == null)
        {
            throw new ArgumentNullException(nameof(columnNames));
        }

        return columnNames.Select(CreateProtoColumn).ToArray();
    }

    /// <summary>The columns as fields, in their order.</summary>
    public Field[] ToDataset(BufferedProtoColumn[] columns, CancellationToken cancellationToken)
    {
        ThrowIfDisposed();
        if (columns == null)
        {
            throw new ArgumentNullException(nameof(columns));
        }

        var fields = new Field[columns.Length];
        for (int i = 0; i < columns.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            fields[i] = columns[i].ToField();
        }

        return fields;
    }

    public void Dispose()
    {
        disposed = true;
    }

    private void ThrowIfDisposed()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(BufferedProtoColumnsFactory));
        }
    }
}
