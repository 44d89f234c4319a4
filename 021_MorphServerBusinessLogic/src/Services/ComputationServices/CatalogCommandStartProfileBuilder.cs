/*
 * Builds a run profile for a catalog command by overriding the hooks of the generic catalog
 * start-profile builder with command-specific answers. The command's target item id is resolved to
 * a catalog entity, and that entity, together with the command's target type and action, drives
 * the other overrides: startup module, apparent entity type, icon name, expected result shape and
 * parameter checks. When the command's target type is Unknown, most overrides fall back to the
 * base behaviour or the entity's own type. Only the base class decides when each hook is called.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Catalog;
using System;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using System.Linq;
using Morph.Server.FSLogic.Models.Scheduling;
using Morph.Engine.RunSession;
using System.Text.Json;
using Microsoft.FSharp.Core;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
namespace Morph.Server.BusinessLogic.Services.ComputationServices;

public class CatalogCommandStartProfileBuilder(
        IFilePathMapper filePathMapper,
        ISpaceCatalogService spaceCatalogService,
        IResultValidatorFactory resultValidatorFactory,
        IComputationFinishedPolicyFactory computationFinishedPolicyFactory)
    : CatalogItemStartProfileBuilderBase<CatalogStartOptions.RunCommand>(
        filePathMapper,
        spaceCatalogService,
        resultValidatorFactory,
        computationFinishedPolicyFactory)
{
    /// <summary>
    /// Resolves the entity the command acts on, failing with a named error before the catalog
    /// lookup if the command has no target id, and again if the id no longer resolves to an item.
    /// </summary>
    protected override async Task<CatalogEntity> GetTargetEntityAsync(
        IServerSpace serverSpace,
        CatalogStartOptions.RunCommand catalogStartOptions,
        CancellationToken cancellationToken)
    {
        if (catalogStartOptions.Command.TargetItemId == null)
            throw new Exception($"Command '{catalogStartOptions.Command.Name}' has no valid target item set");
        
        // Retrieved with CatalogRetrievalOptions.None, so only the item itself is requested and no
        // extra retrieval options are asked for.
        var targetEntity =
            await _spaceCatalogService.GetItem(
                    serverSpace,
                    catalogStartOptions.Command.TargetItemId.Value,
                    CatalogRetrievalOptions.None,
                    cancellationToken);
        if (targetEntity == null)
            throw new Exception($"Command '{catalogStartOptions.Command.Name}' points to non-existent Catalog item. Maybe it was deleted?");

        return targetEntity;
    }

    /// <summary>
    /// Only a Module target makes the run start in a specific module, named by Command.Target;
    /// Unknown and every other target type start in the default module.
    /// </summary>
    protected override StartupModule ComputeStartupModule(
        CatalogEntity targetEntity,
        CatalogStartOptions.RunCommand catalogStartOptions) =>
        catalogStartOptions.Command.TargetType switch
        {
            CatalogItemCommandTargetType.Unknown => StartupModule.Default(),
            CatalogItemCommandTargetType.Module => StartupModule.NewStartupModule(catalogStartOptions.Command.Target),
            _ => StartupModule.Default()
        };

    /// <summary>
    /// The type the run presents as. With an Unknown target type the entity's own type is kept.
    /// Otherwise the action decides: for example, RetrieveFile makes a workflow entity appear as
    /// ComputedFile. Actions without an arm here, such as OpenTableauView and OpenPowerBiView, also
    /// keep the entity's type.
    /// </summary>
    protected override CatalogEntityType ComputeApparentTargetType(
            CatalogEntity targetEntity,
            CatalogStartOptions.RunCommand catalogStartOptions) =>
        catalogStartOptions.Command.TargetType switch
        {
            CatalogItemCommandTargetType.Unknown => targetEntity.Type,
            _ => catalogStartOptions.Command.Action switch
            {
                CatalogItemCommandActionType.RetrieveDataset => CatalogEntityType.ComputedDataset,
                CatalogItemCommandActionType.RetrieveFile => CatalogEntityType.ComputedFile,
                CatalogItemCommandActionType.OpenWebLink => CatalogEntityType.ComputedLink,
                CatalogItemCommandActionType.RunWorkflow => CatalogEntityType.Workflow,
                _ => targetEntity.Type
            }
        };

    /// <summary>
    /// Unlike the apparent type, the Tableau and Power BI view actions share the "Link" icon with
    /// OpenWebLink here. Any action without an arm uses the base class's icon.
    /// </summary>
    protected override FSharpOption<string> GetIconName(
        CatalogEntity targetEntity,
        CatalogStartOptions.RunCommand startOptions)
    {
        if (startOptions.Command.TargetType == CatalogItemCommandTargetType.Unknown)
            return base.GetIconName(targetEntity, startOptions);

        return startOptions.Command.Action switch
        {
            CatalogItemCommandActionType.RetrieveDataset => "Dataset",
            CatalogItemCommandActionType.RetrieveFile => "File",
            CatalogItemCommandActionType.OpenWebLink
            or CatalogItemCommandActionType.OpenTableauView
            or CatalogItemCommandActionType.OpenPowerBiView => "Link",
            CatalogItemCommandActionType.RunWorkflow => "Workflow",
            _ => base.GetIconName(targetEntity, startOptions)
        };
    }

    /// <summary>
    /// Chooses the result the engine should produce and where it should go, per action: datasets go
    /// to the result manager, files and links come back as direct scalar text, and workflows
    /// produce nothing.
    /// </summary>
    protected override (RunSessionExpectedResult, RunSessionResultOutput) ComputeExpectedResult(
            CatalogEntity catalogEntity,
            CatalogStartOptions.RunCommand catalogStartOptions)
    {
        // Both checks run before the Unknown-target fallback, so an entity with no ResultDetail is
        // rejected even when the base class would decide the result.
        if (catalogEntity.ResultDetail is null)
            throw new ArgumentNullException(nameof(catalogEntity.ResultDetail));
        if (catalogStartOptions.Command is null)
            throw new ArgumentNullException(nameof(catalogStartOptions.Command));   

        if (catalogStartOptions.Command.TargetType == CatalogItemCommandTargetType.Unknown)
            return base.ComputeExpectedResult(catalogEntity, catalogStartOptions);

        return catalogStartOptions.Command.Action switch
        {
            CatalogItemCommandActionType.RetrieveDataset => (
                RunSessionExpectedResult.NewTableName(null),
                RunSessionResultOutput.DatasetIntoResultManager),
            CatalogItemCommandActionType.RetrieveFile => (
                RunSessionExpectedResult.NewScalarResult(null),
                RunSessionResultOutput.DirectScalarText),
            CatalogItemCommandActionType.OpenWebLink => (
                RunSessionExpectedResult.NewScalarResult(null),
                RunSessionResultOutput.DirectScalarText),
            CatalogItemCommandActionType.RunWorkflow => (
                RunSessionExpectedResult.NoResult,
                RunSessionResultOutput.DevNull),
            CatalogItemCommandActionType.Unknown => base.ComputeExpectedResult(catalogEntity, catalogStartOptions),
            _ => throw new ArgumentOutOfRangeException(nameof(catalogStartOptions.Command.Action),
                $"Unsupported command action")
        };
    }
    
    /// <summary>
    /// Rejects parameter overrides the command does not expose before running the base validation.
    /// </summary>
    protected override Task ValidateParameters(
            IServerSpace serverSpace,
            CatalogEntity catalogEntity,
            CatalogStartOptions.RunCommand startOptions,
            StartupModule startupModule,
            CancellationToken token)
    {
        if (startOptions.Command is null)
            throw new ArgumentNullException(nameof(startOptions.Command), "Command is null while calculating parameters");
        
        // A parameter counts as known only if its name is a key of the command's ParameterMapping.
        // For example, altering A and B when the mapping holds only A collects B and fails with a
        // message naming it.
        var unknownParamsInCommand = (startOptions.AlteredParameters.Where(p => !startOptions.Command.ParameterMapping.ContainsKey(p.Name)))
            .ToArray();
        if (unknownParamsInCommand.Any())
            throw new Exception($"Command '{startOptions.Command.Name}' doesn't have parameter(s) " +
                                $"{string.Join(", ", unknownParamsInCommand.Select(p => p.Name.InQuotes()))}");
        
        // Reached only when every altered parameter is mapped, so the base checks never see
        // unknown names.
        return base.ValidateParameters(serverSpace, catalogEntity, startOptions, startupModule, token);
    }
}
