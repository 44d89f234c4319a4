/*
 * Holds an authentication attempt's outcome in two optional fields: the last error text and the
 * last authentication time.
 */
using System;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public partial class IdPAuthenticationResult
{ 
    internal FSharpOption<string> lastError;
    internal FSharpOption<DateTime> lastAuthenticatedAt;
}
