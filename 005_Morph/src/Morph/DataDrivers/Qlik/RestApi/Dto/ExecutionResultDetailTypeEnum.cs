// ReSharper disable InconsistentNaming
namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
	/// <summary>
	/// Severity of an execution result detail: Error is 0, Warning 1 and Information 2.
	/// </summary>
	public enum ExecutionResultDetailTypeEnum
	{
		Error,
		Warning,
		Information
	}
}
