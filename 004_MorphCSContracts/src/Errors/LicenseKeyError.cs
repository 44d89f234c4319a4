/*
 * A license error that adds a required, read-only details string and renders the details and the
 * key file path in ToString.
 */
using System;
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors
{
	public class LicenseKeyError : LicenseError
	{
		private string _details = string.Empty;
		public LicenseKeyError(string message, string details, string keyFilePath)	: base(message, keyFilePath)
		{
			if(details == null) throw new ArgumentNullException(/*>alr*/"details"/*lar<*/);
			SetDetails(details);
		}
		public string Details
		{
			get { return _details; }
		}
		private void SetDetails(string details)
		{
			_details = details;
		}
		public override string ToString()
		{
			// Null is already rejected by the base constructor, so this branch means an empty path
			// and prints only the details line. Otherwise the details and the path go on two lines
			// separated by Environment.NewLine.
			if(string.IsNullOrEmpty(KeyFilePath))
			{
				return string.Format(Localize(/*>alr*/"details: {0}"/*lar<*/), Details);
			}
			else
			{
				return string.Format(Localize(/*>alr*/"details: {0}{1}license key file path: {2}"/*lar<*/), Details, Environment.NewLine, KeyFilePath);
			}
		}
	}
}
