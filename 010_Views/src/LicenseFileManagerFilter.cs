using System;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;

/// <summary>
/// Rejects file operations which the current license does not allow.
/// </summary>
public sealed class LicenseFileManagerFilter : IFileManagerLicenseFilter
{
	private readonly Func<bool> _IsLicensed;

	public LicenseFileManagerFilter(Func<bool> isLicensed)
	{
		_IsLicensed = isLicensed;
	}

	/// <summary>
	/// Returns to allow the operation and throws to reject it; unlicensed use allows only listing
	/// and reading anywhere (reading a file is the task that streams its contents, DownloadFileStream),
	/// plus anything on local or network locations.
	/// </summary>
	public void FilterOperation(ILocation location, FileTask task)
	{
		// The license delegate is called on every operation, so its result is never cached here.
		if (_IsLicensed())
		{
			return;
		}
		if (task.Kind == FileTaskKind.List || task.Kind == FileTaskKind.DownloadFileStream)
		{
			return;
		}
		// Network shares are browsed as part of the local file system (LocationType.Local): this version has no
		// location type of their own.
		if (location.LocationType == LocationType.Local)
		{
			return;
		}
		throw new LicenseException(Localizer.Localize<LicenseFileManagerFilter>(ResourceStrings.ResolveString(548507298)));
	}
}
