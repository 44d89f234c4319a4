/*
 * Converts shared connectors between the repository model and the RPC DTO, copying id,
 * last-updated time, user name and the nested serialized connector data field for field. The
 * public methods check their argument for null and pass the nested data to private overloads.
 * Those overloads also throw ArgumentNullException on null, so a connector whose ConnectorData is
 * null cannot be converted in either direction.
 */
using System;
using Morph.AgentContracts.RPCModels.Repository;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class SharedConnectorDtoBuilder
{
    public static SharedConnectorDto ToDto(SharedConnector model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        
        // Throws from the nested ToDto if ConnectorData is null.
        return new SharedConnectorDto
        {
            Id = model.Id,
            LastUpdated = model.LastUpdated,
            UserName = model.UserName,
            ConnectorData = ToDto(model.ConnectorData),
        };
    }

    public static SharedConnector ToModel(SharedConnectorDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        
        return new SharedConnector()
        {
            Id = dto.Id,
            LastUpdated = dto.LastUpdated,
            UserName = dto.UserName,
            ConnectorData  = ToModel(dto.ConnectorData),
        };
    }
    
    
    /// <summary>
    /// Copies class, name, project version and the XML payload unchanged; XmlValue is neither
    /// parsed nor checked here.
    /// </summary>
    private static SerializedConnectorData ToModel(SerializedConnectorDataDto dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }
        
        return new SerializedConnectorData
        {
            Class = dto.Class,
            Name =  dto.Name,
            ProjectVersion = dto.ProjectVersion,
            XmlValue = dto.XmlValue
        };
    }

    /// <summary>
    /// Field-for-field mirror of the model-building overload above.
    /// </summary>
    private static SerializedConnectorDataDto ToDto(SerializedConnectorData model)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }
        
        return new SerializedConnectorDataDto
        {
            Class = model.Class,
            Name =  model.Name,
            ProjectVersion = model.ProjectVersion,
            XmlValue = model.XmlValue
        };
    }

}
