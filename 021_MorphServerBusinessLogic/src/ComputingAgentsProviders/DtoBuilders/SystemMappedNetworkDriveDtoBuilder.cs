using System;
using Morph.AgentContracts.RPCModels.DrivesMapping;
using Morph.Server.FSLogic.Models.DriveMapping;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

/// <summary>
/// Provides builder methods to transform to system mapped network drive DTOs (<see cref="SystemMappedNetworkDriveDto"/>).
/// and internal models (<see cref="SystemMappedNetworkDrive"/>)
/// </summary>
public static class SystemMappedNetworkDriveDtoBuilder
{
    /// <summary>
    /// Creates a DTO from the given model.
    /// </summary>
    /// <param name="model">The model to convert.</param>
    /// <returns>The created DTO.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the model is null.</exception>
    public static SystemMappedNetworkDriveDto ToDto(SystemMappedNetworkDrive model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        return new SystemMappedNetworkDriveDto()
        {
            DriveName = model.Drive,
            ResourceUnc = model.ResourceUnc
        };
    }

    /// <summary>
    /// Creates a model from the given DTO.
    /// </summary>
    /// <param name="dto">The DTO to convert.</param>
    /// <returns>The created model.</returns>
    /// <exception cref="ArgumentNullException">Thrown if the DTO is null.</exception>
    public static SystemMappedNetworkDrive ToModel(SystemMappedNetworkDriveDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        // The model takes its values through the constructor, so any checks it makes there apply
        // to data coming from agents.
        return new SystemMappedNetworkDrive(dto.DriveName, dto.ResourceUnc);
    }
}
