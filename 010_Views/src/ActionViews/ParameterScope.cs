/*
 * Normal has value 0, so a default ParameterScope is Normal.
 */
namespace ActionViews
{
	public enum ParameterScope
	{
		Normal,
		ParametersOnly,
		ParametersExceptCurrent
	}
}
