/*
 * Holds old and new write-password hashes as F# options, and both start as None, which is a null
 * reference at runtime.
 */
using Morph.DataDrivers.RepositoryProviders.Model;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorChangeWritePasswordRequest
{
    public FSharpOption<string> OldPasswordHash { get; set; } = FSharpOption<string>.None;

    public FSharpOption<string> NewPasswordHash { get; set; } = FSharpOption<string>.None;
}
