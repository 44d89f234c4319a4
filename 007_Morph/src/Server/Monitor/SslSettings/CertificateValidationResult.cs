/*
 * Collects the validator's errors and warnings; a certificate counts as valid exactly when no
 * error was added.
 */
using System.Collections.Generic;

namespace Morph.Server.Monitor.SslSettings
{
	internal sealed class CertificateValidationResult
	{
		public bool IsValid => Errors.Count == 0;
		public List<string> Errors { get; } = new List<string>();
		public List<string> Warnings { get; } = new List<string>();
	}
}
