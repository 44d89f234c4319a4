using System;
using Ply;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IConfigurableIdPIntegration : IIdPIntegration
{
    /// <summary>
    /// Provider states that the manager reads when it enumerates, updates or deletes providers.
    /// </summary>
    bool IsConfigured { get; }
    bool CanKeepLongSession { get; }
    bool CanBeDeleted { get; }
    IConfigurableCredentials Credentials{get;}
    /// <summary>
    /// Result of the most recent authentication attempt, as set through UpdateLastResult.
    /// </summary>
    IdPAuthenticationResult LastResult { get; }

    /// <summary>
    /// Called after an authentication attempt with its result
    /// </summary>
    /// <param name="result">Object containing the result of the authentication attempt</param>
    void UpdateLastResult(IdPAuthenticationResult result);
}
