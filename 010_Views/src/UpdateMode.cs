/// <summary>
/// Update policy: automatic bug fixes (zero, the default), automatic new versions, or manual.
/// </summary>
enum UpdateMode
{
	AutoBugFixes,
	AutoNewVersions,
	Manual
}
