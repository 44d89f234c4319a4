/// <summary>
/// Lifecycle of an analysis run; None, the zero value, is the default.
/// </summary>
enum AnalysisState
{
	None,
	Started,
	Complete,
	Canceled
}
