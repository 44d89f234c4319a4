/*
 * Reads a legacy binary workbook: OpenFile pulls the stream named "Workbook" from a compound file
 * and parses it into a WorkbookModel, keeping both the bytes and the model. The base class gets
 * the sheets, numbered from one with their visibility, and the named ranges, each marked not
 * hidden. Sheets are later opened from the kept bytes together with the model's shared strings.
 */
using System;
using System.Linq;
using System.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;

/// <summary>
/// Workbook reader for legacy binary spreadsheet files
/// </summary>
internal sealed class ExcelFileSource : WorkbookReaderBase {

    private string path;

    private byte[] data;

    private WorkbookModel model;

    private ExcelFileSource(string path, byte[] data, WorkbookModel model) : base(CreateParts(model)) {
        StringUtil.EnsureNonEmptyStringArgument(path, nameof(path));
        if (data == null)
            throw new ArgumentNullException(nameof(data));
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        this.path = path;
        this.data = data;
        this.model = model;
    }

    /// <summary>
    /// Opens a workbook file
    /// </summary>
    public static ExcelFileSource OpenFile(string path, CancellationToken cancellation) {
        cancellation.ThrowIfCancellationRequested();

        byte[] data;
        WorkbookModel model;

        try {
            using (CompoundFileReader reader = new CompoundFileReader(path)) {
                data = reader.ReadStreamByName("Workbook", cancellation);
                if (data == null)
                    throw new Exception("The workbook stream was not found");

                model = BinaryDocumentReader.ReadDocument(data, cancellation);
            }
        } catch (OperationCanceledException) {
            throw;
        } catch (OpenFileException) {
            throw;
        } catch (Exception ex) {
            throw new WrongFileFormatException(ex);
        }

        return new ExcelFileSource(path, data, model);
    }

    private static WorkbookParts CreateParts(WorkbookModel model) {
        return new WorkbookParts(
            model.GetTables().Select((sheet, index) => new WorksheetEntry(sheet.GetLabel(), index + 1, ToSheetState(sheet.GetKind()))).ToArray(),
            model.GetNamedRanges().ConvertAll(definedName => new NamedRangeEntry(definedName.GetText(), false)));
    }

    /// <summary>
    /// There is nothing to release here: the compound file reader is closed inside OpenFile, and
    /// only the byte array is kept.
    /// </summary>
    public override void Dispose() {
    }

    public override WorksheetReaderBase ReadSheet(string name, CancellationToken cancellation) {
        SourceToken sheet = model.FindSheet(name);
        if (sheet == null)
            throw new Exception("Worksheet '" + name + "' was not found");

        return WorksheetReader.Open(sheet, data, GetSharedStringsTable(cancellation));
    }

    public override NamedValue FindSheet(string name) {
        DefinedName definedName = model.FindNamedRange(name);
        if (definedName == null)
            throw new Exception("Named range '" + name + "' was not found");

        // Item1 is the cell range; Item2 is handed to the model to find the sheets the reference
        // covers. A null result means the reference form is not handled.
        Tuple<PositionRange, ushort> reference = definedName.ParseReference();
        if (reference == null)
            throw new Exception("Named range '" + name + "' has an unsupported reference");

        RecordHeader[] sheets;
        try {
            sheets = model.GetRangeCells(reference.Item2);
        } catch (Exception) {
            throw new Exception("Cannot resolve the sheet of named range '" + name + "'");
        }

        // A range that spans several sheets is refused; the result pairs the one sheet's label
        // with the range.
        if (sheets.Length > 1)
            throw new Exception("Named range '" + name + "' refers to more than one sheet");

        return new NamedValue(name, sheets[0].GetLabel(), reference.Item1);
    }

    public override SharedStringsTable GetSharedStringsTable(CancellationToken cancellation) {
        return model.GetSharedStrings(cancellation);
    }

    public override Func<BufferedProtoColumnProcessor> CreateColumnProcessorFactory(CancellationToken cancellation) {
        return () => BufferedProtoColumnProcessor.CreateDefaultProcessor();
    }

    /// <summary>
    /// Byte 0 is visible, 1 hidden and 2 very hidden, and other values throw. Because the parts are
    /// built in the constructor, outside OpenFile's try, that ArgumentException is not wrapped as a
    /// wrong-format error.
    /// </summary>
    internal static SheetState ToSheetState(byte state) {
        switch (state) {
            case 0:
                return SheetState.Visible;
            case 1:
                return SheetState.Hidden;
            case 2:
                return SheetState.VeryHidden;
            default:
                throw new ArgumentException("Unknown sheet state");
        }
    }
}
