/*
 * Describes an identity provider's credentials: id, type, name and enabled flag, whether they are
 * complete, a method to validate that, and serialization to an XDocument.
 */
using System;
using System.Xml.Linq;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using Ply;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IIdPCredentials
{
    XDocument ToXml();
    void ValidateIsComplete();
    bool IsComplete { get; }
    IdPId IdPId { get; }
    IdPType Type { get; }
    string Name { get; }
    bool IsEnabled { get; }
}
