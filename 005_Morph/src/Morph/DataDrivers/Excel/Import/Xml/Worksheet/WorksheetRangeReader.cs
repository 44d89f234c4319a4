/*
 * Reads the cells of a spreadsheet worksheet from an XmlReader positioned in its XML, either only
 * to find the span of used rows and columns (ScanRange) or to load a block of rows into proto
 * columns (ReadRange). ReadRange parses on the calling thread and turns each row in range into
 * small commands (cell value, row end, run of empty rows). BackgroundColumnWriter batches those
 * commands and hands them to a worker task, which converts the values and adds them to the columns
 * in queue order. Both threads share a linked cancellation source, so a failure on either side
 * stops the other. Row numbers must strictly increase, and cell columns must increase within a
 * row.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using System.Xml;

namespace Morph.DataDrivers.Excel.Import.Xml.Worksheet;

public partial class WorksheetRangeReader
{
  private XmlReader reader;
  private PrefetchProxyStream prefetchProxy;
  private DataDrivers.Excel.Import.Model.SharedStringsTable sharedStrings;
  private IProtoColumn[] columns;
  private bool outOfRangeDoublesAsText;
  private string valueTag;
  private string textTag;
  private string cellTag;
  private string namespaceUri;

  /// <summary>
  /// prefetchProxy may be null only when ReadRange is never called, because the worker calls it
  /// unconditionally.
  /// </summary>
  public WorksheetRangeReader(
    XmlReader source,
    PrefetchProxyStream prefetchProxy,
    DataDrivers.Excel.Import.Model.SharedStringsTable table,
    IProtoColumn[] columns,
    bool outOfRangeDoublesAsText
    )
  {
    this.columns = columns;
    this.reader = source;
    this.prefetchProxy = prefetchProxy;
    this.sharedStrings = table;
    this.outOfRangeDoublesAsText = outOfRangeDoublesAsText;
  }

  /// <summary>
  /// Sets rowNumber from the current row element's r attribute, or to the previous number plus one
  /// when r is missing or not positive; rows r=3 and then an unnumbered row give 3 and 4. An
  /// explicit r below the previous number throws a bad-format error and one equal to it throws a
  /// system failure, so row numbers only ever increase.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private void AdvanceRowNumber(ref int rowNumber)
  {
    string attribute = reader.GetAttribute("r");
    int explicitRow = attribute != null ? System.Xml.XmlConvert.ToInt32(attribute) : 0;
    if (explicitRow > 0)
    {
      if (explicitRow < rowNumber)
        ThrowHelpers.ThrowBadFileFormat(explicitRow);
      if (explicitRow == rowNumber)
        ThrowHelpers.ThrowSystemFailure(explicitRow);
      rowNumber = explicitRow;
    }
    else
      rowNumber = rowNumber + 1;
  }

  /// <summary>
  /// Finds the used range without loading values: the shared strings table is empty and there are
  /// no columns because scanning reads only cell references, and the null prefetch proxy is never
  /// touched because no writer is created.
  /// </summary>
  internal static CellPositionRange ScanRange(XmlReader reader, CancellationToken cancellationToken)
  {
    var rangeReader = new WorksheetRangeReader(reader, null, DataDrivers.Excel.Import.Model.SharedStringsTable.CreateEmpty(), Array.Empty<IProtoColumn>(), false);
    return rangeReader.Scan(cancellationToken);
  }

  /// <summary>
  /// Walks every row element and each of its cell children, tracking the smallest and largest row
  /// and column; a sheet with no rows gives -1 for all four bounds, and rows without cells leave
  /// the column bounds at -1.
  /// </summary>
  private CellPositionRange Scan(CancellationToken cancellationToken)
  {
    var state = new ScanState()
    {
      owner = this,
      minColumn = -1,
      maxColumn = -1,
      row = 0,
      column = 0
    };
    var firstRow = -1;
    var lastRow = -1;
    var lineTag = "row";
    while (reader.ReadToFollowing(lineTag, reader.NamespaceURI))
    {
      cancellationToken.ThrowIfCancellationRequested();
      // Column numbering restarts at 0 for each row, so a first cell without r gets column 1.
      state.column = 0;
      AdvanceRowNumber(ref state.row);
      if (firstRow == -1 || state.row < firstRow)
        firstRow = state.row;
      if (lastRow == -1 || state.row > lastRow)
        lastRow = state.row;
      if (reader.ReadToDescendant("c", reader.NamespaceURI))
      {
        ScanCell(ref state);
        while (reader.ReadToNextSibling("c", reader.NamespaceURI))
          ScanCell(ref state);
      }
    }
    return new CellPositionRange(state.minColumn, firstRow, state.maxColumn, lastRow);
  }

  /// <summary>
  /// Loads rows startRow through endRow, both inclusive; columnMapping maps a sheet column number
  /// to a column index, and columns outside it or mapped to a negative value are skipped. Unless
  /// the read stops early, endRow - startRow + 1 rows are queued in total, with gaps filled by
  /// empty rows.
  /// </summary>
  public void ReadRange(
    ReadOnlySpan<int> columnMapping,
    int startRow,
    int endRow,
    CancellationToken userRequestedCancellation)
  {
    var writer = new BackgroundColumnWriter(columns, sharedStrings, prefetchProxy, outOfRangeDoublesAsText);
    try
    {
      // The linked source lets either a user cancellation or a worker failure stop both threads.
      using var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(userRequestedCancellation);
      writer.Start(linkedCancellationTokenSource);
      try
      {
        ReadRows(writer, columnMapping, startRow, endRow, linkedCancellationTokenSource.Token);
        // Complete hands over the last partial batch and waits for the worker, rethrowing any
        // exception it raised.
        writer.Complete();
      }
      catch (OperationCanceledException)
      {
        // When the cancellation came from a worker failure, Complete waits for the worker so its
        // own exception surfaces instead of the cancellation; a user cancellation is rethrown as
        // is.
        if (writer.IsFaulted())
          writer.Complete();
        throw;
      }
      catch
      {
        // Any other error cancels the worker's token before the error propagates.
        linkedCancellationTokenSource.Cancel();
        throw;
      }
    }
    finally
    {
      // After Complete the task is already cleared; otherwise Dispose stops and waits for the
      // worker.
      writer.Dispose();
    }
  }

  private void ReadRows(BackgroundColumnWriter writer, ReadOnlySpan<int> columnMapping, int startRow, int endRow, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Names are added to the reader's name table so that LocalName and NamespaceURI return the
    // same string instances, which lets the loops below compare them by reference.
    valueTag = reader.NameTable.Add("v");
    textTag = reader.NameTable.Add("t");
    cellTag = reader.NameTable.Add("c");

    // The namespace of the node the reader is on when ReadRows starts becomes the sheet namespace;
    // row and cell elements in any other namespace are ignored.
    namespaceUri = reader.NameTable.Add(reader.NamespaceURI);
    int lastRow, rowNumber, trailingRows;

    string lineTag = reader.NameTable.Add("row");
    // ReSharper disable PossibleUnintendedReferenceComparison
    lastRow = 0;
    rowNumber = 0;
    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.Element && (object)reader.LocalName == (object)lineTag && (object)reader.NamespaceURI == (object)namespaceUri)
      {
        AdvanceRowNumber(ref rowNumber);
        // Rows before startRow are only noted so that gap counting starts from them; the first row
        // past endRow ends the read.
        if (rowNumber < startRow)
          lastRow = rowNumber;
        else if (rowNumber > endRow)
          break;
        else
        {
          // With startRow 5 and previous row 3, a row r=7 gives 7 - max(4, 3) - 1 = 2 empty rows,
          // for rows 5 and 6; a row directly after the previous one gives 0.
          int missingRows = rowNumber - Math.Max(startRow - 1, lastRow) - 1;
          if (missingRows > 0)
            writer.QueueEmptyRows(missingRows);
          lastRow = rowNumber;
          // An empty row element leaves the reader on the row itself, so the depth check in
          // ReadRowCells ends at once and the row is queued with no cells.
          if (!reader.IsEmptyElement)
            reader.Read();
          ReadRowCells(writer, columnMapping, rowNumber);
          writer.QueueRowEnd();
          cancellationToken.ThrowIfCancellationRequested();
        }
      }
    }
    // ReSharper restore PossibleUnintendedReferenceComparison
    trailingRows = endRow - Math.Max(startRow - 1, lastRow);
    if (trailingRows > 0)
      writer.QueueEmptyRows(trailingRows);
  }

  /// <summary>
  /// The unsigned compare sends both negative and too-large column numbers to -1 in one test; -1,
  /// or any negative mapped value, means the column is not loaded.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static int GetMappedPosition(ReadOnlySpan<int> columnMapping, int columnNumber)
  {
    uint index = (uint)columnNumber;
    if (index >= (uint)columnMapping.Length)
      return -1;
    return columnMapping[(int)index];
  }

  /// <summary>
  /// A cell without r (a null string gives an empty span) takes the column after previousColumn. A
  /// reference that parses to column and row both 0 fails, as does one on another row or one whose
  /// column is not greater than previousColumn.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static int GetColumnNumber(ReadOnlySpan<char> cellReference, int rowNumber, int previousColumn)
  {
    int column = previousColumn + 1;
    if (cellReference.Length > 0)
    {
      SheetHelper.ParseCellReference(cellReference, out column, out int row);
      if ((column | row) == 0)
        ThrowHelpers.ThrowGenericFailure();
      else if (row != rowNumber)
        ThrowHelpers.ThrowUnexpectedSpan(cellReference, rowNumber);
      else if (previousColumn >= column)
        ThrowHelpers.ThrowInvalidFormatValue(column);
    }
    return column;
  }

  /// <summary>
  /// Reads the cells of one row, starting on the row's first child and stopping when the reader
  /// climbs back to depth 2 or the input ends. Each mapped cell is queued with its kind and raw
  /// text; unmapped cells are skipped whole, and a cell with neither v nor t queues nothing, so the
  /// row end fills that column.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.AggressiveOptimization)]
  private void ReadRowCells(BackgroundColumnWriter writer, ReadOnlySpan<int> columnMapping, int rowNumber)
  {
    int column = 0;
    while (reader.Depth > 2)
    {
      if (reader.NodeType != XmlNodeType.Element || (object)reader.LocalName != (object)cellTag || (object)reader.NamespaceURI != (object)namespaceUri)
      {
        if (!reader.Read())
          break;
      }
      else
      {
        column = GetColumnNumber(reader.GetAttribute("r").AsSpan(), rowNumber, column);
        int position = GetMappedPosition(columnMapping, column);
        if (position < 0)
        {
          reader.Skip();
        }
        else
        {
          // A missing t attribute becomes an empty span and so a number.
          string attribute = reader.GetAttribute("t");
          CellKind kind = GetCellKind(attribute.AsSpan());
          string content = null;
          string text = null;
          // Moves into the cell's children; for an empty cell element this lands on the next node
          // at depth 3 or less, so the inner loop is skipped and nothing is queued.
          reader.Read();
          // Direct children of the cell at depth 4, and the text of an inline string at depth 5,
          // are read as values; deeper nodes, such as the text inside runs, are passed over here.
          while (reader.Depth > 3)
          {
            if ((reader.Depth != 4 && reader.Depth != 5) || reader.NodeType != XmlNodeType.Element)
            {
              if (reader.Read())
                continue;
              break;
            }
            string localName = reader.LocalName;
            if ((object)localName == (object)valueTag)
              content = reader.ReadElementContentAsString();
            else if ((object)localName == (object)textTag)
              text = reader.ReadElementContentAsString();
            else if (!reader.Read())
              break;
          }
          if (content != null || text != null)
          {
            // Only the inlineStr type, mapped to FormulaString, takes its value from t, and it
            // must have one; a t element under any other type is rejected. Every other type uses
            // the v text.
            if (text == null && kind == CellKind.FormulaString)
              ThrowHelpers.ThrowMissingFormatData();
            if (text != null && kind != CellKind.FormulaString)
              ThrowHelpers.ThrowInvalidFormatString(attribute);
            string value = kind == CellKind.FormulaString ? text : content;
            writer.QueueCell(kind, position, value);
          }
        }
      }
    }
  } // Row node read

  [Conditional("DEBUG")]
  private void DebugLog()
  {
    _ = reader.NodeType;
    _ = reader.LocalName;
  }

  [Conditional("DEBUG")]
  private void DebugTransfer(int iteration)
  {
  }

  /// <summary>
  /// Maps a cell's t attribute to the kind used by the writer, and treats unknown or empty values
  /// as numbers; str maps to InlineString, whose text WriteBatch decodes, and inlineStr maps to
  /// FormulaString, whose text it adds as is.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static CellKind GetCellKind(ReadOnlySpan<char> typeValue)
  {
    if (typeValue.SequenceEqual("s".AsSpan()))
      return CellKind.SharedString;
    if (typeValue.SequenceEqual("b".AsSpan()))
      return CellKind.Boolean2;
    if (typeValue.SequenceEqual("e".AsSpan()))
      return CellKind.Error2;
    if (typeValue.SequenceEqual("str".AsSpan()))
      return CellKind.InlineString;
    return typeValue.SequenceEqual("inlineStr".AsSpan()) ? CellKind.FormulaString : CellKind.Number2;
  }

  /// <summary>
  /// Checks the cell reference in the same way as ReadRowCells and widens the column bounds; state
  /// is passed by ref so the updates reach Scan.
  /// </summary>
  private void ScanCell(ref ScanState state)
  {
    string reference = reader.GetAttribute("r");
    state.column = GetColumnNumber(reference.AsSpan(), state.row, state.column);
    if (state.minColumn == -1 || state.column < state.minColumn)
      state.minColumn = state.column;
    if (state.maxColumn == -1 || state.column > state.maxColumn)
      state.maxColumn = state.column;
  }

  /// <summary>
  /// Hands cell commands from the reading thread to one worker task in batches of 512: the reader
  /// fills current and, when it is full, queues it and takes a recycled batch from the pool. The
  /// worker sees a batch only once it is full or Complete queues the last one.
  /// </summary>
  private sealed class BackgroundColumnWriter : IDisposable
  {
    private Task task;
    private IProtoColumn[] columns;
    private DataDrivers.Excel.Import.Model.SharedStringsTable sharedStrings;
    private PrefetchProxyStream prefetchProxy;
    private bool outOfRangeDoublesAsText;
    /// <summary>
    /// Volatile because one thread sets these flags while the other reads them.
    /// </summary>
    private volatile bool abandoned;
    private volatile bool completed;
    private volatile bool faulted;
    private ConcurrentQueue<RowBatch> queue = new ConcurrentQueue<RowBatch>();
    private ConcurrentStack<RowBatch> pool = new ConcurrentStack<RowBatch>();
    /// <summary>
    /// Filled only by the reading thread; the worker never touches it.
    /// </summary>
    private RowBatch current = new RowBatch();
    /// <summary>
    /// Set when a batch is queued, so a blocked worker need not wait out its full 1 ms timeout.
    /// </summary>
    private AutoResetEvent signal = new AutoResetEvent(false);

    internal BackgroundColumnWriter(IProtoColumn[] columns, DataDrivers.Excel.Import.Model.SharedStringsTable sharedStrings, PrefetchProxyStream prefetchProxy, bool outOfRangeDoublesAsText)
    {
      this.columns = columns;
      this.sharedStrings = sharedStrings;
      this.prefetchProxy = prefetchProxy;
      this.outOfRangeDoublesAsText = outOfRangeDoublesAsText;
    }

    public bool IsFaulted()
    {
      return faulted;
    }

    public void QueueEmptyRows(int count)
    {
      Enqueue(new CellCommand() { kind = CellKind.EmptyRows, count = count });
    }

    public void QueueRowEnd()
    {
      Enqueue(new CellCommand() { kind = CellKind.RowEnd });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void QueueCell(CellKind kind, int position, string text)
    {
      Enqueue(new CellCommand() { kind = kind, text = text, column = (ushort)position });
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Enqueue(CellCommand command)
    {
      if (current.TryAdd(command))
        return;
      FlushCurrent(command);
    }

    /// <summary>
    /// Runs when current is full: queues it, switches to a pooled or new batch, adds the command
    /// that did not fit, and wakes the worker.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FlushCurrent(CellCommand command)
    {
      queue.Enqueue(current);
      if (!pool.TryPop(out current))
        current = new RowBatch();
      current.TryAdd(command);
      signal.Set();
    }

    /// <summary>
    /// Clears the used items so their strings are no longer held, then resets the count and last
    /// flag before FlushCurrent can reuse the batch.
    /// </summary>
    private void Recycle(RowBatch batch)
    {
      batch.GetItems().Clear();
      batch.Reset();
      batch.SetLast(false);
      pool.Push(batch);
    }

    /// <summary>
    /// A writer can be started only once; a second call while the task is set throws. The worker
    /// runs as a long-running task on the linked token, so a cancellation before it starts leaves
    /// the task cancelled.
    /// </summary>
    internal void Start(CancellationTokenSource linkedSource)
    {
      var worker = new WriterWorker();
      worker.owner = this;
      worker.linkedSource = linkedSource;
      if (task != null)
        throw new InvalidOperationException(StringResolver.Lookup(-1523361254));
      worker.spinner = default(SpinWait);
      worker.token = worker.linkedSource.Token;
      task = Task.Factory.StartNew(new Action(worker.Run), worker.token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    /// <summary>
    /// written tracks which columns got a value in the current row. A row end calls AddNothing on
    /// each column that did not and clears the flags, which keeps the columns aligned row by row;
    /// an empty-rows command passes its count to AddEmptyRows.
    /// </summary>
    private void WriteBatch(Span<bool> written, RowBatch batch)
    {
      Span<CellCommand> items = batch.GetItems();
      for (int index = 0; index < items.Length; index++)
      {
        ref CellCommand command = ref items[index];
        if (command.kind == CellKind.EmptyRows)
        {
          DataDriversUtil.AddEmptyRows(columns, command.count);
        }
        else if (command.kind == CellKind.RowEnd)
        {
          for (int i = 0; i < written.Length; i++)
          {
            if (!written[i])
              columns[i].AddNothing();
            written[i] = false;
          }
        }
        else
        {
          string text = command.text;
          int position = command.column;
          IProtoColumn column = columns[position];
          written[position] = true;
          switch (command.kind)
          {
            case CellKind.SharedString:
            {
              // A shared-string cell's text is an index into the table; an index at or beyond
              // Count throws.
              int stringIndex = int.Parse(text);
              if (sharedStrings.Count <= stringIndex)
                ThrowHelpers.ThrowInvalidFormatOffset(stringIndex);
              column.Add(sharedStrings.GetAndDecodeWithCache(stringIndex));
              break;
            }
            case CellKind.InlineString:
              column.Add(SheetHelper.DecodeXmlName(text));
              break;
            case CellKind.FormulaString:
              column.Add(text);
              break;
            case CellKind.Number2:
              // A number that fails to parse or add becomes an error value in that cell rather
              // than stopping the read. The message is built from fixed text, the raw value (or a
              // substitute when it is empty) and the exception message.
              try
              {
                double value = double.Parse(text, CultureInfo.InvariantCulture);
                ProtoColumnExtensions.AddDouble(column, value, outOfRangeDoublesAsText);
              }
              catch (Exception ex)
              {
                string message = StringResolver.Lookup(-1523361309) + (string.IsNullOrEmpty(text) ? StringResolver.Lookup(-1523361323) : text) + StringResolver.Lookup(-1523336639);
                column.AddError(message + ex.Message);
              }
              break;
            case CellKind.Boolean2:
              column.Add(text == StringResolver.Lookup(-1523344202));
              break;
            case CellKind.Error2:
              if (text.StartsWith(StringResolver.Lookup(-1523371083)))
                text = text.Substring(1);
              column.AddError(text);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Queues current marked as last, even if it is empty, then blocks until the worker finishes,
    /// and GetResult rethrows the worker's exception. The task is cleared afterwards, so a second
    /// call returns at once.
    /// </summary>
    internal void Complete()
    {
      if (task == null)
        return;
      if (!completed)
      {
        current.SetLast(true);
        queue.Enqueue(current);
        current = null;
        completed = true;
        signal.Set();
      }
      task.GetAwaiter().GetResult();
      task.Dispose();
      task = null;
    }

    internal void Abandon()
    {
      abandoned = true;
      task = null;
    }

    /// <summary>
    /// If the worker is still running, sets abandoned so its loop exits and waits for it. Any
    /// failure is discarded, so the exception already propagating from ReadRange is kept.
    /// </summary>
    public void Dispose()
    {
      if (task != null)
      {
        abandoned = true;
        try
        {
          task.Wait();
        }
        catch (AggregateException)
        {
        }
        task = null;
      }
      signal?.Dispose();
      signal = null;
    }

    /// <summary>
    /// State for the worker task: the owning writer, a SpinWait for short idle periods, and the
    /// linked source it cancels on failure.
    /// </summary>
    internal sealed class WriterWorker
    {
      public BackgroundColumnWriter owner;
      public SpinWait spinner;
      public CancellationToken token;
      public CancellationTokenSource linkedSource;

      /// <summary>
      /// Loops until the last batch arrives, the writer is abandoned or the token is cancelled.
      /// Each dequeued batch is written and then recycled, except the last one. With an empty queue
      /// it calls Prefetch(16384) and waits only when that returns less than 4096, first by
      /// spinning and, once a spin would yield, by blocking on the signal for up to 1 ms.
      /// </summary>
      internal void Run()
      {
        // One flag per column, kept across batches because a row can span two batches.
        Span<bool> written = new bool[owner.columns.Length];
        try
        {
          owner.prefetchProxy.Prefetch(32768);
          while (!owner.abandoned && !token.IsCancellationRequested)
          {
            if (owner.queue.TryDequeue(out RowBatch batch))
            {
              owner.WriteBatch(written, batch);
              if (batch.IsLast())
                break;
              owner.Recycle(batch);
            }
            else if (owner.prefetchProxy.Prefetch(16384) < 4096)
            {
              if (!spinner.NextSpinWillYield)
              {
                spinner.SpinOnce();
              }
              else
              {
                owner.signal.WaitOne(TimeSpan.FromMilliseconds(1L));
                spinner.Reset();
              }
            }
          }
        }
        catch
        {
          // Marks the failure for ReadRange and cancels the linked source so the reading thread
          // stops at its next cancellation check; the rethrow faults the task.
          owner.faulted = true;
          linkedSource.Cancel();
          throw;
        }
      }
    }
  }

  /// <summary>
  /// Fixed array of 512 commands filled from index 0; count is the number in use and isLast marks
  /// the final batch of a read.
  /// </summary>
  private sealed class RowBatch
  {
    private int count;
    private bool isLast;
    private CellCommand[] items = new CellCommand[512];

    public Span<CellCommand> GetItems()
    {
      return items.AsSpan(0, count);
    }

    public bool IsLast()
    {
      return isLast;
    }

    public void SetLast(bool value)
    {
      isLast = value;
    }

    /// <summary>
    /// Returns false without storing anything when the array is full, so the caller moves on to a
    /// new batch.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryAdd(CellCommand command)
    {
      CellCommand[] buffer = items;
      uint index = (uint)count;
      if (index < (uint)buffer.Length)
      {
        buffer[(int)index] = command;
        count++;
        return true;
      }
      return false;
    }

    public void Reset()
    {
      count = 0;
    }
  }

  [StructLayout(LayoutKind.Auto)]
  private struct ScanState
  {
    public WorksheetRangeReader owner;
    public int column;
    public int row;
    public int minColumn;
    public int maxColumn;
  }

  /// <summary>
  /// One queued instruction: count is used only by EmptyRows, column and text only by cell kinds,
  /// and RowEnd uses neither.
  /// </summary>
  private struct CellCommand
  {
    internal string text;
    internal int count;
    internal ushort column;
    internal CellKind kind;
  }
} // WorksheetRangeReader
