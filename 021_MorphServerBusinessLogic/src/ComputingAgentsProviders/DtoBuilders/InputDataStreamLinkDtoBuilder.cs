/*
 * Converts an optional input data stream link between an F# option and a DTO reference, mapping
 * None to null and null back to None.
 */
using Microsoft.FSharp.Core;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class InputDataStreamLinkDtoBuilder
{
    public static InputDataStreamLinkDto ToDto(FSharpOption<InputDataStreamLink> inputDataStream)
    {
        // Match takes a Some branch and a None branch; the None branch returns null, and the
        // option-valued Encoding and BindToParameter go through AsNullableString.
        return inputDataStream.Match(
            s => new InputDataStreamLinkDto()
            {
                Encoding = s.Encoding.AsNullableString(),
                InputDataStreamToken = s.InputDataStreamToken,
                BindToParameter = s.BindToParameter.AsNullableString()
            },
            () => null
        );
    }

    public static FSharpOption<InputDataStreamLink> ToModel(InputDataStreamLinkDto dto)
    {
        if (dto == null)
        {
            return FSharpOption<InputDataStreamLink>.None;
        }
        // SomeIfNotNull reverses AsNullableString for the two optional fields, while the token is
        // passed as is.
        return FSharpOption<InputDataStreamLink>.Some(new InputDataStreamLink(
            dto.InputDataStreamToken,
            dto.Encoding.SomeIfNotNull(),
            dto.BindToParameter.SomeIfNotNull()
        ));
    }
}
