/*
 * Static checks for entries of a certificate whitelist. A host must be at most 253 characters
 * after trimming and must be recognized by Uri.CheckHostName. A fingerprint must be 64 hex
 * characters after trimming. Each check returns false with a message in the out parameter, or true
 * with null.
 */
using System;
using System.Linq;

namespace Morph.CSContracts.Network
{
	public static class SslCertificatesWhitelistValidatorsInternal
	{
	  public static bool IsHostValid(string host, out string errorText)
	  {
	    // A null or empty host passes, so an entry may leave its host unset.
	    if (string.IsNullOrEmpty(host))
	    {
	      errorText = null;
	      return true;
	    }

	    host = host.Trim();

	    if (host.Length > 253)
	    {
	      errorText = "Host cannot exceed 253 characters";
	      return false;
	    }

	    if (Uri.CheckHostName(host) == UriHostNameType.Unknown)
	    {
	      errorText = "Host contains invalid characters";
	      return false;
	    }

	    errorText = null;
	    return true;
	  }

	  public static bool IsFingerprintValid(string fingerprint, out string error)
	  {
	    var generalErrorMessage = "Fingerprint must be sha256 of certificates data.";

	    if (fingerprint == null)
	    {
	      error = generalErrorMessage;
	      return false;
	    }

	    fingerprint = fingerprint.Trim();

	    if (string.IsNullOrEmpty(fingerprint))
	    {
	      error = generalErrorMessage;
	      return false;
	    }

	    // 32 * 2 is the 32 bytes of a SHA-256 digest written as two hex digits each, the form that
	    // GetSha256Fingerprint in SslManager produces.
	    if (fingerprint.Length != 32 * 2)
	    {
	      error = "Value of sha256 should be exactly 64 characters.";
	      return false;
	    }

	    if (!IsHexString(fingerprint))
	    {
	      error = "Fingerprint must contain only hex characters";
	      return false;
	    }

	    error = null;
	    return true;
	  }

	  public static bool IsHexCharacter(char c)
	  {
	    return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
	  }

	  public static bool IsHexString(string str)
	  {
	    str = str.Trim();
	    // Odd-length strings fail even when every character is hex; upper- and lower-case digits
	    // are both accepted.
	    return (str.Length % 2 == 0) && (str.All(IsHexCharacter));
	  }
	}
}
