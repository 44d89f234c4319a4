/*
 * Checks host entries and hexadecimal fingerprint strings, and reports why a value fails through
 * an out parameter. Both validators trim their input before checking. IsFingerprintValid depends
 * on IsHexString, which in turn tests each character with IsHexCharacter.
 */
using System.Linq;
using System;

namespace Morph.CSContracts.Network {

	public static class SslCertificatesWhitelistValidatorsInternal {

		public static bool IsHostValid(string host, out string errorText)
		{
			// A null or empty host is accepted with no error text, so only a non-empty value is
			// checked further.
			if (host == null || host.Length == 0) {
				errorText = null;
				return true;
			}

			// Remove spaces.
			host = host.Trim();

			// Check length.
			if (host.Length > 253) {
				errorText = "Host length should not exceed 253 characters.";
				return false;
			}

			// Check whether it is valid.
			if (Uri.CheckHostName(host) == UriHostNameType.Unknown) {
				// Reached when Uri.CheckHostName cannot classify the trimmed text as a DNS name or
				// an IPv4 or IPv6 address.
				errorText = "Host should only contain a domain name or an IP address, without protocol, port, or path information.";
				return false;
			}

			errorText = null;
			return true;
		}

		public static bool IsFingerprintValid(string fingerprint, out string error)
		{
			const string notProvided = "Fingerprint is required.";
			if (fingerprint == null) {
				error = notProvided;
				return false;
			}

			// Remove spaces.
			fingerprint = fingerprint.Trim();

			// Check not nullity.
			if (fingerprint.Length == 0) {
				error = notProvided;
				return false;
			}

			// Check length.
			if (fingerprint.Length != 64) {
				// The length is measured after trimming, so surrounding whitespace does not count.
				error = "Fingerprint length should be 64 characters.";
				return false;
			}

			// Check each character.
			if (!IsHexString(fingerprint)) {
				// IsHexString trims again and also requires an even length, which the 64-character
				// check already guarantees.
				error = "Fingerprint should only contain hexadecimal characters";
				return false;
			}

			error = null;
			return true;
		}

		public static bool IsHexCharacter(char c)
		{
			return
				(c >= '0' && c <= '9') ||
				(c >= 'a' && c <= 'f') ||
				(c >= 'A' && c <= 'F');
		}

		public static bool IsHexString(string str)
		{
			str = str.Trim();
			// An empty string passes, because 0 is even and All is true when there are no
			// elements. "abc" fails on its odd length, and a null string throws on Trim.
			return (str.Length % 2 == 0) && str.All(IsHexCharacter);
		}
	}
}
