namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using System;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// The class responsible for building dtos out of model and vice versa for the DataStoreRecallResult type.
/// </summary>
public static class DataStoreRecallResultDtoBuilder
{
    /// <summary>
    /// Constructs a dto out of DataStoreRecallResult model.
    /// </summary>
    /// <exception cref="NotImplementedException">Unsupported <paramref name="model"/> type.</exception>
    public static DataStoreRecallResultDto ToDto(this DataStoreRecallResult model)
    {
        // Unlike ToModel there is no null check; a null model falls to the discard arm and throws
        // NotImplementedException rather than ArgumentNullException.
        return model switch
        {
            DataStoreRecallResult.Data v => new DataStoreRecallResultDto.Data { Etag = v.etag, Value = v.raw },
            _ when model.IsNoData => new DataStoreRecallResultDto.NoData(),
            _ => throw new NotImplementedException(),
        };
    }

    /// <summary>
    /// Constructs a model out of DataStoreRecallResultDto.
    /// </summary>
    /// <exception cref="NotImplementedException">Unsupported <paramref name="dto"/> type.</exception>
    public static DataStoreRecallResult ToModel(this DataStoreRecallResultDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        return dto switch
        {
            DataStoreRecallResultDto.Data v => DataStoreRecallResult.NewData(v.Value, v.Etag),
            DataStoreRecallResultDto.NoData => DataStoreRecallResult.NoData,
            _ => throw new NotImplementedException(),
        };
    }
}
