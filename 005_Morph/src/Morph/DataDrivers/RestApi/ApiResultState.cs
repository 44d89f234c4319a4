namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Starts at 1, so a default (zero) value is neither state.
	/// </summary>
	public enum ApiResultState
	{
		// ReSharper disable once InconsistentNaming
		Ok = 1,
		// ReSharper disable once InconsistentNaming
		Error = 2
	}
}
