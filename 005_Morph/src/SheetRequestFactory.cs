using Google.Apis.Sheets.v4.Data;
using Morph.CSContracts.Util;
/// <summary>
/// Provides methods for constructing GURs.
/// </summary>
internal static class SheetRequestFactory
{
  /// <summary>
  /// Returns a spreadsheet structure with the specified name and one sheet with the
  /// specified name, id, number of columns and rows.
  /// </summary>
  /// <param name="spreadsheetName">A name of the spreadsheet.</param>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="sheetName">A name of the sheet.</param>
  /// <param name="columnCount">Count of columns in the sheet ( at least 0 ).</param>
  /// <param name="rowCount">Count of rows in the sheet ( at least 0 ).</param>
  /// <param name="columnWidths">Ширины столбцов в пикселах.</param>
  public static Spreadsheet CreateSpreadsheet(
    string spreadsheetName, int sheetId, string sheetName, int columnCount, int rowCount, int[] columnWidths)
  {
    // Every check runs before any object is built, so invalid input never yields a half-filled
    // spreadsheet.
    StringUtil.EnsureNonEmptyStringArgument (spreadsheetName, StringResolver.Lookup (-1523390035));
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390060));

    StringUtil.EnsureNonEmptyStringArgument (sheetName, StringResolver.Lookup (-1523380185));
    if (columnCount < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390069));

    if (rowCount < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390082));

    // Create sheet
    var sheet = new Sheet ();
    sheet.Properties = new SheetProperties ();
    sheet.Properties.SheetId = sheetId;
    sheet.Properties.Title = sheetName;
    sheet.Properties.SheetType = StringResolver.Lookup (-1523388707);
    sheet.Properties.GridProperties = new GridProperties
    {
      ColumnCount = columnCount,
      RowCount = rowCount,
    };

    // One DimensionProperties per entry in columnWidths; the array length is not checked against
    // columnCount.
    DimensionProperties[] dimProps = System.Array.ConvertAll (columnWidths, cw => new DimensionProperties () { PixelSize = cw });
    // Widths travel as column metadata of the sheet's single GridData block.
    sheet.Data = new GridData[]
    {
      new GridData()
      {
        ColumnMetadata = dimProps
      }
    };

    // Create spreadsheet
    var spreadsheet = new Spreadsheet ();
    spreadsheet.Properties = new SpreadsheetProperties ();
    spreadsheet.Properties.Title = spreadsheetName;
    spreadsheet.Sheets = new Sheet[] { sheet };

    return spreadsheet;
  }

  /// <summary>
  /// Returns a request with the specified parameters for adding a new sheet
  /// to spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="sheetName">A name of the sheet.</param>
  /// <param name="columnCount">Count of columns in the sheet ( at least 0 ).</param>
  /// <param name="rowCount">Count of rows in the sheet ( at least 0 ).</param>
  public static Request CreateAddSheetRequest(int sheetId, string sheetName, int columnCount, int rowCount)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390091));

    StringUtil.EnsureNonEmptyStringArgument (sheetName, StringResolver.Lookup (-1523380185));
    if (columnCount < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390104));

    if (rowCount < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390113));

    var request = new Request ();
    request.AddSheet = new AddSheetRequest ();
    request.AddSheet.Properties = new SheetProperties ();
    request.AddSheet.Properties.SheetId = sheetId;
    request.AddSheet.Properties.Title = sheetName;
    request.AddSheet.Properties.GridProperties = new GridProperties
    {
      ColumnCount = columnCount,
      RowCount = rowCount,
    };

    return request;
  }

  /// <summary>
  /// Returns a request with the specified parameters for renaming the specified sheet of spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="sheetName">A new name of the sheet.</param>
  public static Request CreateUpdateSheetTitleRequest(int sheetId, string sheetName)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390126));

    StringUtil.EnsureNonEmptyStringArgument (sheetName, StringResolver.Lookup (-1523380600));
    var request = new Request ();
    request.UpdateSheetProperties = new UpdateSheetPropertiesRequest ();
    // The field mask limits the update to the listed properties, so fields not named in it keep
    // their values.
    request.UpdateSheetProperties.Fields = StringResolver.Lookup (-1523390135);
    request.UpdateSheetProperties.Properties = new SheetProperties ();
    request.UpdateSheetProperties.Properties.SheetId = sheetId;
    request.UpdateSheetProperties.Properties.Title = sheetName;
    return request;
  }

  /// <summary>
  /// Returns a request with the specified parameters for changing size
  /// of the specified sheet of the spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="newColumnCount">A new count of columns in the sheet ( positive ).</param>
  /// <param name="newRowCount">A new count of rows in the sheet ( positive ).</param>
  public static Request CreateUpdateSheetGridRequest(int sheetId, int newColumnCount, int newRowCount)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390147));

    // Resizing needs at least one column and one row, while creation elsewhere accepts zero.
    if (newColumnCount <= 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523342659), StringResolver.Lookup (-1523390160));

    if (newRowCount <= 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523342659), StringResolver.Lookup (-1523390169));

    var request = new Request ();
    request.UpdateSheetProperties = new UpdateSheetPropertiesRequest ();
    request.UpdateSheetProperties.Fields = StringResolver.Lookup (-1523390182);
    request.UpdateSheetProperties.Properties = new SheetProperties ();
    request.UpdateSheetProperties.Properties.SheetId = sheetId;
    request.UpdateSheetProperties.Properties.GridProperties = new GridProperties
    {
      ColumnCount = newColumnCount,
      RowCount = newRowCount,
    };

    return request;
  }

  /// <summary>
  /// Returns a request with the specified parameters for renaming
  /// and changing size of the specified sheet of the spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="newTitle">A new name of the sheet.</param>
  /// <param name="newColumnCount">A new count of columns in the sheet ( positive ).</param>
  /// <param name="newRowCount">A new count of rows in the sheet ( positive ).</param>
  public static Request CreateUpdateSheetRequest(int sheetId, string newTitle, int newColumnCount, int newRowCount)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390201));

    StringUtil.EnsureNonEmptyStringArgument (newTitle, StringResolver.Lookup (-1523380600));
    if (newColumnCount <= 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523342659), StringResolver.Lookup (-1523390214));

    if (newRowCount <= 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523342659), StringResolver.Lookup (-1523390223));

    var request = new Request ();
    request.UpdateSheetProperties = new UpdateSheetPropertiesRequest ();
    // One request carries both the new title and the new size, so the field mask must name both.
    request.UpdateSheetProperties.Fields = StringResolver.Lookup (-1523390236);
    request.UpdateSheetProperties.Properties = new SheetProperties ();
    request.UpdateSheetProperties.Properties.SheetId = sheetId;
    request.UpdateSheetProperties.Properties.Title = newTitle;
    request.UpdateSheetProperties.Properties.GridProperties = new GridProperties
    {
      ColumnCount = newColumnCount,
      RowCount = newRowCount,
    };

    return request;
  }

  /// <summary>
  /// Returns a request with specified parameters for deleting
  /// specified sheet of a spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  public static Request CreateDeleteSheetRequest(int sheetId)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390264));

    var request = new Request ();
    request.DeleteSheet = new DeleteSheetRequest ();
    request.DeleteSheet.SheetId = sheetId;
    return request;
  }

  /// <summary>
  /// Returns a request with specified parameters for appending
  /// rows to end of a sheet of a spreadsheet.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="rows">Rows for appending ( not null ).</param>
  public static Request CreateAppendCellsRequest(int sheetId, System.Collections.Generic.IList<RowData> rows)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390273));

    if (rows == null)
      throw new System.ArgumentNullException (StringResolver.Lookup (-1523390286));

    var request = new Request ();
    request.AppendCells = new AppendCellsRequest ();
    // The field mask decides which parts of each cell are written; the append and update requests
    // share it.
    request.AppendCells.Fields = StringResolver.Lookup (-1523414926);
    request.AppendCells.Rows = rows;
    request.AppendCells.SheetId = sheetId;
    return request;
  }

  /// <summary>
  /// Returns a request with specified parameters for writing
  /// rows into a sheet of a spreadsheet starting from its first cell.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="rows">Rows for writing ( not null ).</param>
  public static Request CreateUpdateCellsRequest(int sheetId, System.Collections.Generic.IList<RowData> rows)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390295));

    if (rows == null)
      throw new System.ArgumentNullException (StringResolver.Lookup (-1523390308));

    var request = new Request ();
    request.UpdateCells = new UpdateCellsRequest ();
    request.UpdateCells.Fields = StringResolver.Lookup (-1523414926);
    request.UpdateCells.Rows = rows;
    // Writing always starts at the top-left cell, row 0 and column 0, so existing data there is
    // overwritten.
    request.UpdateCells.Start = new GridCoordinate ()
    {
      SheetId = sheetId,
      ColumnIndex = 0,
      RowIndex = 0,
    };

    return request;
  }

  /// <summary>
  /// Возвращает запрос с указанными параметрами копирования данных 
  /// из одного листа таблицы в другой.
  /// </summary>
  /// <param name="sourceSheetId">идентификатор исходного листа.</param>
  /// <param name="destSheetId">Идентификатор листа назначения.</param>
  /// <param name="endColumnIndex">Индекс конечного столбца для копирования</param>
  /// <param name="endRowIndex">Индекс конечной строки для копирования</param>
  public static Request CreateCopyPasteRequest(int sourceSheetId, int destSheetId, int endColumnIndex, int endRowIndex)
  {
    // Only the source id is checked for being negative; destSheetId is passed through unchecked.
    if (sourceSheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390317));

    if (endColumnIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390330));

    if (endRowIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390339));

    var request = new Request { CopyPaste = new CopyPasteRequest () };
    // The end indexes of a GridRange are exclusive, so endColumnIndex 3 and endRowIndex 5 cover
    // columns 0 to 2 and rows 0 to 4.
    request.CopyPaste.Source = new GridRange ()
    {
      SheetId = sourceSheetId,
      StartColumnIndex = 0,
      StartRowIndex = 0,
      EndColumnIndex = endColumnIndex,
      EndRowIndex = endRowIndex
    };

    // The destination has the same bounds as the source, so the block lands at the same position
    // on the target sheet.
    request.CopyPaste.Destination = new GridRange ()
    {
      SheetId = destSheetId,
      StartColumnIndex = 0,
      StartRowIndex = 0,
      EndColumnIndex = endColumnIndex,
      EndRowIndex = endRowIndex
    };

    request.CopyPaste.PasteOrientation = StringResolver.Lookup (-1523390352);
    request.CopyPaste.PasteType = StringResolver.Lookup (-1523390363);
    return request;
  }

  /// <summary>
  /// Возвращает запрос с указанными параметрами перемещения данных 
  /// из одного листа таблицы в другой.
  /// </summary>
  /// <param name="sourceSheetId">идентификатор исходного листа.</param>
  /// <param name="destSheetId">Идентификатор листа назначения.</param>
  /// <param name="endColumnIndex">Индекс конечного столбца для копирования</param>
  /// <param name="endRowIndex">Индекс конечной строки для копирования</param>
  public static Request CreateCutPasteRequest(int sourceSheetId, int destSheetId, int endColumnIndex, int endRowIndex)
  {
    if (sourceSheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390384));

    if (endColumnIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390393));

    if (endRowIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390406));

    var request = new Request { CutPaste = new CutPasteRequest () };
    request.CutPaste.Source = new GridRange ()
    {
      SheetId = sourceSheetId,
      StartColumnIndex = 0,
      StartRowIndex = 0,
      EndColumnIndex = endColumnIndex,
      EndRowIndex = endRowIndex
    };

    // Cut-paste takes only a top-left anchor; the size of the pasted block comes from the source
    // range.
    request.CutPaste.Destination = new GridCoordinate
    {
      SheetId = destSheetId,
      ColumnIndex = 0,
      RowIndex = 0
    };

    request.CutPaste.PasteType = StringResolver.Lookup (-1523390363);
    return request;
  }

  /// <summary>
  /// Returns a request for a setting width of a column.
  /// </summary>
  /// <param name="sheetId">An ID of the sheet.</param>
  /// <param name="columnIndex">An index of the column (0..).</param>
  /// <param name="pixelSize">Linear size of a column in pixels (at least 0).</param>
  public static Request CreateUpdateDimensionRequest(int sheetId, int columnIndex, int pixelSize)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390415));

    if (columnIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390428));

    if (pixelSize < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390437));

    var request = new Request ();
    request.UpdateDimensionProperties = new UpdateDimensionPropertiesRequest ();
    request.UpdateDimensionProperties.Fields = StringResolver.Lookup (-1523390450);
    // The range is half-open, so columnIndex 4 gives StartIndex 4 and EndIndex 5, exactly one
    // column.
    request.UpdateDimensionProperties.Range = new DimensionRange ()
    {
      SheetId = sheetId,
      StartIndex = columnIndex,
      EndIndex = columnIndex + 1,
      Dimension = StringResolver.Lookup (-1523390466),
    };

    request.UpdateDimensionProperties.Properties = new DimensionProperties ()
    {
      PixelSize = pixelSize
    };

    return request;
  }

  /// <summary>
  /// Возвращает запрос для установки формата чисел в указанный столбец таблицы
  /// </summary>
  /// <param name="sheetId">The ID of the sheet for which the format should be set.</param>
  /// <param name="columnIndex">The index of the column for which formatting is to be determined.</param>
  /// <param name="startRowIndex">The index of the initial row for which formatting is to be determined.</param>
  /// <param name="numberFormat">The * Google API * number formatting definition element .</param>
  public static Request CreateRepeatCellRequest(int sheetId, int columnIndex, int startRowIndex, NumberFormat numberFormat)
  {
    if (sheetId < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390480));

    if (columnIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390489));

    if (startRowIndex < 0)
      throw new System.ArgumentException (StringResolver.Lookup (-1523341540), StringResolver.Lookup (-1523390502));

    if (numberFormat == null)
      throw new System.ArgumentNullException (StringResolver.Lookup (-1523390511));

    var request = new Request();
    request.RepeatCell = new RepeatCellRequest();
    // The field mask limits the write to the cell format, so the values in the cells are kept.
    request.RepeatCell.Fields = StringResolver.Lookup (-1523390524);
    // With no EndRowIndex, the range runs from startRowIndex to the last row of the sheet.
    request.RepeatCell.Range = new GridRange()
    {
      SheetId = sheetId,
      StartColumnIndex = columnIndex,
      EndColumnIndex = columnIndex + 1,
      StartRowIndex = startRowIndex
    };
    request.RepeatCell.Cell = new CellData();    
    request.RepeatCell.Cell.UserEnteredFormat = new CellFormat()
    {
      NumberFormat = numberFormat
    };

    return request;
  }
}
