/*
 * A license filter whose FilterOperation does nothing, leaving every task unchanged.
 */
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager {

	public class NoOpLicenseFilter : IFileManagerLicenseFilter {
		public NoOpLicenseFilter() { }

		public void FilterOperation(ILocation location, FileTask task) { }
	}
}
