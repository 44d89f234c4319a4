/// <summary>
/// Aggregates over a column: sum, minimum, maximum and average, Sum first.
/// </summary>
enum ColumnStatistic
{
	Sum,
	Min,
	Max,
	Avg
}
