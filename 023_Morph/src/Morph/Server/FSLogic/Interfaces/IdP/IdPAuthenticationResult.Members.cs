using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

public partial class IdPAuthenticationResult
{
    private IdPAuthenticationResult(FSharpOption<string> lastError, FSharpOption<DateTime> lastAuthenticatedAt)
    {
        this.lastError = lastError;
        this.lastAuthenticatedAt = lastAuthenticatedAt;
    }

    public static IdPAuthenticationResult None { get; } = new IdPAuthenticationResult(FSharpOption<string>.None, FSharpOption<DateTime>.None);

    public static IdPAuthenticationResult Error(string error) => new IdPAuthenticationResult(FSharpOption<string>.Some(error), FSharpOption<DateTime>.None);

    public static IdPAuthenticationResult Success(DateTime authenticatedAt) => new IdPAuthenticationResult(FSharpOption<string>.None, FSharpOption<DateTime>.Some(authenticatedAt));

    public FSharpOption<string> LastError => this.lastError;

    public FSharpOption<DateTime> LastAuthenticatedAt => this.lastAuthenticatedAt;
}
