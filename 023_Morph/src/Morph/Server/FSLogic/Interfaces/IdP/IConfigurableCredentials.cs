/*
 * Extends IIdPCredentials and redeclares its members: name, IdP id, type, enabled and completeness
 * flags, XML export and a completeness check.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IConfigurableCredentials : IIdPCredentials
{
    string Name { get; }
    IdPId IdPId { get; }
    IdPType Type { get; }
    bool IsEnabled { get; }
    bool IsComplete { get; }
    XDocument ToXml();
    void ValidateIsComplete();
}
