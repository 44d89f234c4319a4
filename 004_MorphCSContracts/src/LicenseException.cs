using System;

namespace Morph.CSContracts
{
	/// <summary>
	/// Raised when an operation needs a licence (or a licensed feature) that is not there; the
	/// message tells what is missing.
	/// </summary>
	public class LicenseException : Exception
	{
		public LicenseException(string message) : base(message)
		{
		}
	} //LicenseException
}
