/*
 * Converts a request to resolve a server space file as a local file between its business-level
 * parts and the RPC DTO, in both directions. ToDto serializes the initiator context to the DTO's
 * string form and turns the access mode into its DTO enum. ToModel reverses both steps and returns
 * the parts as a named tuple. A request passed through ToDto and then ToModel comes back with the
 * same space name, path and mode.
 */
using Morph.AgentContracts.RPCModels;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class ResolveServerFileAsLocalFileRequestDtoBuilder
{
    public static ResolveServerFileAsLocalFileRequestDto ToDto(
        InitiatorContextDescriptor initiatorContextDescriptor,
        string spaceName,
        string relativeFilePath,
        ServerSpaceFileAccessMode accessMode
    )
    {
        return new ResolveServerFileAsLocalFileRequestDto
        {
            SpaceName = spaceName,
            RelativeFilePath = relativeFilePath,
            Mode = MapMode(accessMode),
            InitiatorContextDescriptor = initiatorContextDescriptor.Serialize(),
        };
    }

    public static (
        InitiatorContextDescriptor initiatorContextDescriptor,
        string spaceName,
        string relativeFilePath,
        ServerSpaceFileAccessMode accessMode
    ) ToModel(
        ResolveServerFileAsLocalFileRequestDto dto
    )
    {
        // Only the DTO itself is checked for null; its space name and path strings are passed
        // through unchanged.
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        return (
            initiatorContextDescriptor: InitiatorContextDescriptor.Deserialize(
                dto.InitiatorContextDescriptor
            ),
            spaceName: dto.SpaceName,
            relativeFilePath: dto.RelativeFilePath,
            accessMode: MapMode(dto.Mode)
        );
    }

    /// <summary>
    /// The two MapMode overloads mirror each other, so a new mode needs a case in both, or the
    /// direction without it throws.
    /// </summary>
    private static ServerSpaceFileAccessModeDto MapMode(ServerSpaceFileAccessMode mode)
    {
        switch (mode)
        {
            case ServerSpaceFileAccessMode.Read:
                return ServerSpaceFileAccessModeDto.Read;
            case ServerSpaceFileAccessMode.Write:
                return ServerSpaceFileAccessModeDto.Write;
            default:
                throw new NotSupportedException(
                    "Not supported value for ServerSpaceFileAccessMode"
                );
        }
    }

    private static ServerSpaceFileAccessMode MapMode(ServerSpaceFileAccessModeDto mode)
    {
        switch (mode)
        {
            case ServerSpaceFileAccessModeDto.Read:
                return ServerSpaceFileAccessMode.Read;
            case ServerSpaceFileAccessModeDto.Write:
                return ServerSpaceFileAccessMode.Write;
            default:
                throw new NotSupportedException(
                    "Not supported value for ServerSpaceFileAccessModeDto"
                );
        }
    }
}
