/*
 * Looks up the gateway push type handler matching a push type, a DTO type, a configuration type or
 * trigger data, returning the handler directly rather than as an option.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushTypeHandlerRegistry
{
    IGatewayPushTypeHandler FindByGatewayPushType(GatewayPushType gatewayPushType);
    IGatewayPushTypeHandler FindByDtoType(Type dtoType);
    IGatewayPushTypeHandler FindByConfigType(Type configType);
    IGatewayPushTypeHandler FindByData(GatewayPushTriggerData data);
}
