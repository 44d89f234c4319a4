/// <summary>
/// Licence key usage; NoKey is zero and so is the default.
/// </summary>
enum LicenseMode2
{
	NoKey,

	Lease,
	
	UseKey,

	/// <summary>A licence bound to the computer: the server link dialog hides its licensing tab for it; the licence manager
	/// makes no configuration of it (it refuses it as an unsupported mode).</summary>
	ComputerBased,
}
