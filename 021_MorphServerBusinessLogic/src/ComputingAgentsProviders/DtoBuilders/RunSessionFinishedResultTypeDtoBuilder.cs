/*
 * Converts the expected result of a run session between the engine's union value and one of three
 * DTO subclasses: nothing, table or scalar. Each named result carries an optional table name,
 * which becomes a nullable string in the DTO and an option again on the way back.
 */
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.FSContracts;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

public static class RunSessionFinishedResultTypeDtoBuilder
{
    public static RunSessionExpectedResultDto ToDto(Engine.RunSession.RunSessionExpectedResult model)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));

        var finishedPoint = model;

        // Every branch of the switch returns or throws, so the body runs at most once and the loop
        // acts as a single check; a NoResult value skips it and yields the nothing DTO.
        while (!finishedPoint.IsNoResult)
        {
            switch (finishedPoint)
            {
                case Engine.RunSession.RunSessionExpectedResult.TableName tblName:
                {
                    return new RunSessionExpectedResultTableDto()
                    {
                        TableName = tblName.Item.AsNullableString(),
                    };
                }
                case Engine.RunSession.RunSessionExpectedResult.ScalarResult scalarResult:
                {
                    return new RunSessionExpectedResultScalarDto()
                    {
                        TableName = scalarResult.Item.AsNullableString(),
                    };
                }
                default:
                    // A union case that is not NoResult, TableName or ScalarResult is unsupported.
                    throw new NotSupportedException();
            }
        }

        return new RunSessionExpectedResultNothingDto();
    }

    public static Engine.RunSession.RunSessionExpectedResult ToModel(
        RunSessionExpectedResultDto dto
    )
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        switch (dto)
        {
            case RunSessionExpectedResultNothingDto noResult:
                return Engine.RunSession.RunSessionExpectedResult.NoResult;
            case RunSessionExpectedResultTableDto tableResult:
                return Engine.RunSession.RunSessionExpectedResult.NewTableName(
                    OptionExt.SomeIfNotNull(tableResult.TableName)
                );
            case RunSessionExpectedResultScalarDto scalarResult:
                return Engine.RunSession.RunSessionExpectedResult.NewScalarResult(
                    OptionExt.SomeIfNotNull(scalarResult.TableName)
                );
            default:
                throw new NotSupportedException();
        }
    }
}
