/*
 * Abstract base for license-related errors that carries the path of the license key file. Both
 * constructors reject a null path, and the second also attaches a location obtained from
 * Location.Of(sourceAction).
 */
using System;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Errors
{
	public abstract class LicenseError : Error
	{
		public string KeyFilePath
		{
			get;
			private set;
		} = string.Empty;
		public LicenseError(string message, string keyFilePath)	: base(message)
		{
			if(keyFilePath == null) throw new ArgumentNullException(/*>alr*/"keyFilePath"/*lar<*/);
			KeyFilePath = keyFilePath;
		}
		public LicenseError(string message, string keyFilePath, ActionBase sourceAction) : base(message, Location.Of(sourceAction))
		{
			if(keyFilePath == null) throw new ArgumentNullException(/*>alr*/"keyFilePath"/*lar<*/);
			KeyFilePath = keyFilePath;
		}
	}
}
