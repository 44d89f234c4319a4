/// <summary>
/// Which parameters to display: All (zero, the default), Constant or Calculated.
/// </summary>
enum ParameterDisplayMode
{
	All,
	Constant,
	Calculated
}
