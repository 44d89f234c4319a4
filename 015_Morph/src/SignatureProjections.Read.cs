// Reading a signed licence key into its stored licence. The key that verifies a licence's signature
// is not in the tree, so no key can be verified here: every key is refused, and the licence check
// reports it as an unreadable key.
using System;
using Microsoft.FSharp.Core;

internal static partial class SignatureProjections
{
    internal static FSharpResult<LicenseStorage.StoredLicense, Exception> ReadSignedLicense(string keyText)
    {
        return FSharpResult<LicenseStorage.StoredLicense, Exception>.NewError(
            new InvalidOperationException("The licence key's signature cannot be verified."));
    }
}
