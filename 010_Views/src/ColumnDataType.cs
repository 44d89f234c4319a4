/// <summary>
/// The part of a cross table a legend item (a ColumnBinding) stands for: a row column, a column column or a metric.
/// </summary>
internal enum ColumnDataType
{
    Row,
    Column,
    Metric,

    // No part: the column drop handler lets such a binding through without checking it against the rows
    None,

    // The plural names one legend switch reads
    Rows = Row,
    Columns = Column,
    Metrics = Metric
}
