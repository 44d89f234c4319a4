// ReSharper disable InconsistentNaming
namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
	/// <summary>
	/// States of a task execution, implicitly numbered from NeverStarted as 0 through Reset as 12.
	/// </summary>
	public enum ExecutionResultStatusEnum
	{
		NeverStarted,
		Triggered,
		Started,
		Queued,
		AbortInitiated,
		Aborting,
		Aborted,
		FinishedSuccess,
		FinishedFail,
		Skipped,
		Retry,
		Error,
		Reset
	}
}
