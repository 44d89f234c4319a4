/*
 * Maps any model that carries a causality id and a logical clock into a CausalityDto, with the id
 * rendered as a string and a null model rejected.
 */
using System;
using Morph.Server.Dto.V1;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class CausalityIdDtoBuilder
{
    public static CausalityDto ToDto(IHasCausalityId model)
    {
        if (model == null) 
            throw new ArgumentNullException(nameof(model));
            
        return new CausalityDto
               {
                   CausalityId = model.CausalityId.AsString(), 
                   LogicalClock = model.LogicalClock
               };
    }
}
