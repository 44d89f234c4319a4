/*
 * Sends a single password hash for checking, which defaults to an empty string.
 */
using Morph.DataDrivers.RepositoryProviders.Model;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorValidateWritePasswordRequest
{
    public string PasswordHash { get; set; } = string.Empty;
}
