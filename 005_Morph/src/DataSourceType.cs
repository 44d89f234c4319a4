/// <summary>
/// The kind of a sheet a workbook's sheet list names (the type byte of its entry). The reader takes
/// only ODBCStyle entries, the worksheets (type 0).
/// </summary>
internal enum DataSourceType : byte
{
    ODBCStyle = 0,
}
