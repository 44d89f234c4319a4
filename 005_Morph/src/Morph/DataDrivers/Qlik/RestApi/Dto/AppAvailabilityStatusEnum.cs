// ReSharper disable InconsistentNaming
namespace Morph.DataDrivers.Qlik.RestApi.Dto
{
	/// <summary>
	/// Availability states of a Qlik app, numbered in declaration order from NotApplicable as 0.
	/// </summary>
	public enum AppAvailabilityStatusEnum
	{
		NotApplicable,
		Available,
		NoActiveRoute,
		NoConfiguredRoute,
		NotSynced,
		NotMigrated
	}
}
