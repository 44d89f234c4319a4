/*
 * Maps network-drive authentication between the server model and the RPC DTO. The default case is
 * tested before the credential case, and any other model or mode throws NotSupportedException.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.DrivesMapping.NetworkDriveAuthenticationDto;
using Model = Morph.Server.FSLogic.Models.ServerSettings.NetworkDriveAuthentication;

public static class NetworkDriveAuthenticationDtoBuilder
{
    public static Dto ToDto(Model model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // IsDefault is tested first, so a default model maps to Default mode whatever its runtime
        // type.
        return model switch
        {
            _ when model.IsDefault => new()
            {
                Mode = Morph.AgentContracts.RPCModels.DrivesMapping.NetworkDriveAuthenticationModeDto.Default,
            },
            Model.UserCredentials uc => new()
            {
                Mode = Morph.AgentContracts.RPCModels.DrivesMapping.NetworkDriveAuthenticationModeDto.UserCredentials,
                Password = uc.password,
                User = uc.user,
            },
            _ => throw new NotSupportedException("not supported type of NetworkDriveAuthentication"),
        };
    }

    public static Model ToModel(Dto? dto)
    {
        // A missing DTO is read as default authentication rather than an error.
        if (dto == null)
        {
            return Model.Default;
        }

        if (dto.Mode == Morph.AgentContracts.RPCModels.DrivesMapping.NetworkDriveAuthenticationModeDto.Default)
        {
            return Model.Default;
        }

        if (dto.Mode == Morph.AgentContracts.RPCModels.DrivesMapping.NetworkDriveAuthenticationModeDto.UserCredentials)
        {
            // Only the user name is validated; the password is passed through as received.
            if (string.IsNullOrWhiteSpace(dto.User))
            {
                throw new ArgumentException("User is required for UserCredentials mode", nameof(dto));
            }
            return Model.NewUserCredentials(dto.User, dto.Password);
        }

        throw new NotSupportedException($"Unsupported auth mode: {dto.Mode}");
    }
}
