// ReSharper disable InconsistentNaming
namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
	/// <summary>
	/// Reload is zero and so is the default value.
	/// </summary>
	public enum TaskTypeEnum
	{
		Reload,
		ExternalProgram,
		UserSync
	}
}
