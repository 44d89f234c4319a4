/// <summary>
/// Licence key usage; NoKey is zero and so is the default.
/// </summary>
enum LicenseMode2
{
	NoKey,

	Lease,
	
	UseKey,
}
