/*
 * Builds the CatalogStartProfile that describes how to start a computation for a published catalog
 * item. BuildProfileAsync gets the target entity from the abstract GetTargetEntityAsync and
 * rejects it if it is null or cannot be computed. It then fills the profile with a result
 * validator, a finish strategy and project details, and validates parameters and the input dataset
 * before it assigns the startup module and the parameters. Database-query items are switched to a
 * virtual-project start strategy that carries the compressed query text. The protected virtual
 * hooks let subclasses change the icon, apparent type, tracker, source type, startup module,
 * validation and expected result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Model.CompressedData;
using Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy;
using Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    ///     Базовый класс для билдеров профиля запуска файлов проекта, которые находятся в каталоге и опубликованы на
    ///     сервере
    /// </summary>
    public abstract class CatalogItemStartProfileBuilderBase<TStartOptions>
    : ICatalogItemStartProfileBuilder<TStartOptions>
    where TStartOptions : CatalogStartOptions
    {
        /// <summary>
        /// Resolves the entity's project location to an absolute path, both for ProjectDetails and
        /// for the project validation in ValidateParameters.
        /// </summary>
        private readonly IFilePathMapper _filePathMapper;
        /// <summary>
        /// Protected so subclasses can use it, for example inside GetTargetEntityAsync; here it
        /// checks the published project against the requested parameters.
        /// </summary>
        protected readonly ISpaceCatalogService _spaceCatalogService;
        private readonly IResultValidatorFactory _resultValidatorFactory;
        private readonly IComputationFinishedPolicyFactory _computationFinishedPolicyFactory;

        /// <summary>
        /// Subclass hook that picks the catalog entity to run; a null result is turned into an
        /// exception by BuildProfileAsync.
        /// </summary>
        protected abstract Task<CatalogEntity> GetTargetEntityAsync(IServerSpace serverSpace, TStartOptions catalogStartOptions, CancellationToken cancellationToken);

        protected CatalogItemStartProfileBuilderBase([NotNull] IFilePathMapper filePathMapper, [NotNull] ISpaceCatalogService spaceCatalogService, [NotNull] IResultValidatorFactory resultValidatorFactory, [NotNull] IComputationFinishedPolicyFactory computationFinishedPolicyFactory)
        {
            _filePathMapper = filePathMapper;
            _spaceCatalogService = spaceCatalogService;
            _resultValidatorFactory = resultValidatorFactory;
            _computationFinishedPolicyFactory = computationFinishedPolicyFactory;
        }

        /// <summary>
        /// Any validation failure throws before the profile is returned, so callers never get a
        /// partly validated profile.
        /// </summary>
        public virtual async Task<CatalogStartProfile> BuildProfileAsync(IServerSpace serverSpace, TStartOptions catalogStartOptions, CancellationToken token)
        {
            var targetEntity = await GetTargetEntityAsync(serverSpace, catalogStartOptions, token);

            // The null check runs before CanBeComputed; the message uses ?. so a null entity
            // produces an empty name instead of a NullReferenceException.
            if (targetEntity == null || !CatalogItemHelper.CanBeComputed(targetEntity))
            {
                throw new Exception($"Catalog item '{targetEntity?.DisplayName}' cannot be computed");
            }

            // Without a project file the path stays None, and ProjectDetails below becomes None as
            // well.
            var projectPath = CatalogItemHelper.HasProjectFile(targetEntity)
                ? CatalogItemHelper.GetAbsoluteProjectPath(targetEntity, serverSpace, _filePathMapper)
                : FSharpOption<string>.None;

            // RunSessionStartStrategy starts as the local-project-file strategy and is replaced
            // further down for database-query items; the validator and finish strategy are awaited
            // one after the other while the initializer runs.
            var startProfile = new CatalogStartProfile
            {
                TargetEntity                = targetEntity,
                IconName                    = GetIconName(targetEntity, catalogStartOptions),
                ReplaceableComputationId    = catalogStartOptions.ReplaceableComputationId,
                Validator                   = await _resultValidatorFactory.CreateValidator(targetEntity),
                EventSourceType             = EventSourceType.NewCatalog(targetEntity.FullPath),
                RunSessionStartStrategy     = LocalProjectFileRunSessionStartStrategy.Instance,
                ComputationFinishStrategy   = await _computationFinishedPolicyFactory.MaybeCreateReplaceStrategy(targetEntity, catalogStartOptions.ReplaceableComputationId),
                ProjectDetails              = projectPath.IsSome()
                    ? new ProjectDetails(projectPath.Value, FSharpOption<DateTime>.None)
                    : FSharpOption<ProjectDetails>.None,
                UploadContextId             = catalogStartOptions.UploadContextId,
                InputDatasetTicket          = catalogStartOptions.InputDatasetTicket,
                CausalityId                 = catalogStartOptions.CausalityId
            };

            // Materialized with ToArray, so the parameter list stored in the profile does not
            // re-run the LINQ projection each time it is enumerated.
            var assignedParameters = catalogStartOptions.AlteredParameters.Select(e => new AssignedParameter(e.Name, e.Value)).ToArray();
            // Computed before validation because ValidateParameters uses the module to decide
            // whether the entity's own parameter names are checked too.
            StartupModule startupModule = ComputeStartupModule(targetEntity, catalogStartOptions);

            await ValidateParameters(
                serverSpace,
                targetEntity,
                catalogStartOptions,
                startupModule,
                token
            );

            // Checked after parameter validation, so a missing ticket is reported only when the
            // parameters are acceptable.
            ValidateInputDataset(targetEntity, catalogStartOptions);

            startProfile.StartupModule = startupModule;
            startProfile.Parameters = assignedParameters;

            // For query items the query from the start options wins; when none is given, the query
            // stored on the catalog entity is used.
            if (targetEntity.ResultDetail is CatalogDatabaseQueryResult queryResult)
            {
                string queryRaw = catalogStartOptions.Query.Match(
                    q => q.RawQueryXml,
                    () => queryResult.RawQuery
                );

                startProfile.QueryCompressed = new CompressedString(queryRaw).SomeIfNotNull();
                startProfile.RunSessionStartStrategy = VirtualProjectQueryRunSessionStartStrategy.Instance;
            }

            // The same apparent type goes to both the source type and the tracker, so a subclass
            // override changes both consistently.
            CatalogEntityType apparentTargetType = ComputeApparentTargetType(targetEntity, catalogStartOptions);
            (RunSessionExpectedResult expectedResult, RunSessionResultOutput output) = ComputeExpectedResult(targetEntity, catalogStartOptions);

            startProfile.ExpectedResult = expectedResult;
            startProfile.RunSessionResultOutput = output;
            startProfile.RunSessionSourceType = ComputeExpectedSourceType(targetEntity, catalogStartOptions, apparentTargetType);
            startProfile.ItemTracker = CreateItemTracker(targetEntity, catalogStartOptions, apparentTargetType);

            return startProfile;
        }

        /// <summary>
        /// Default icon is the entity's own icon, None when it is null or empty; startOptions is
        /// unused here and is available to overrides.
        /// </summary>
        protected virtual FSharpOption<string> GetIconName(CatalogEntity targetEntity, TStartOptions startOptions)
        {
            return targetEntity.Icon.SomeIfNotNullOrEmptyString();
        }

        protected virtual CatalogEntityType ComputeApparentTargetType(CatalogEntity targetEntity, TStartOptions catalogStartOptions)
        {
            return targetEntity.Type;
        }

        protected virtual IDataTracker CreateItemTracker(CatalogEntity targetEntity, TStartOptions catalogStartOptions, CatalogEntityType apparentType)
        {
            return new CatalogItemTracker(targetEntity, apparentType);
        }

        protected virtual RunSessionSourceType ComputeExpectedSourceType(
            CatalogEntity targetEntity,
            TStartOptions catalogStartOptions,
            CatalogEntityType apparentType)
        {
            // Records the entity id together with the apparent type's name as text.
            return RunSessionSourceType.NewCatalog(targetEntity.Id, apparentType.ToString());
        }

        protected virtual StartupModule ComputeStartupModule(CatalogEntity targetEntity, TStartOptions catalogStartOptions)
        {
            return StartupModule.Default();
        }

        protected virtual void ValidateInputDataset(CatalogEntity targetEntity, TStartOptions catalogStartOptions)
        {
            if (CatalogItemHelper.AcceptsInputDataset(targetEntity) && catalogStartOptions.InputDatasetTicket.IsNone())
            {
                throw new Exception($"Catalog item '{targetEntity.DisplayName}' requires an input dataset ticket.");
            }
        }

        /// <summary>
        /// Maps the entity's result kind to what the run session should produce: dataset,
        /// transformer and database-query items expect a table name and store the dataset in the
        /// result manager; URI and server-file items expect a scalar written as direct text;
        /// workflow and exporter items expect nothing and their output goes to DevNull.
        /// </summary>
        protected virtual (RunSessionExpectedResult expectedResult, RunSessionResultOutput output) ComputeExpectedResult(CatalogEntity catalogEntity, TStartOptions catalogStartOptions)
        {
            if (catalogEntity.ResultDetail == null)
            {
                // Gets an ArgumentNullException named "ResultDetail" instead of falling through to
                // the NotSupportedException default.
                throw new ArgumentNullException(nameof(catalogEntity.ResultDetail));
            }
            switch (catalogEntity.ResultDetail)
            {
                case CatalogComputedDatasetResult _:
                case CatalogTransformerResult _:
                    return (RunSessionExpectedResult.NewTableName(FSharpOption<string>.None), RunSessionResultOutput.DatasetIntoResultManager);
                case CatalogComputedUriResult _:
                    return (RunSessionExpectedResult.NewScalarResult(FSharpOption<string>.None), RunSessionResultOutput.DirectScalarText);
                case CatalogComputedServerFileResult _:
                    return (RunSessionExpectedResult.NewScalarResult(FSharpOption<string>.None), RunSessionResultOutput.DirectScalarText);
                case CatalogDatabaseQueryResult _:
                    return (RunSessionExpectedResult.NewTableName(FSharpOption<string>.None), RunSessionResultOutput.DatasetIntoResultManager);
                case CatalogWorkflowResult:
                case CatalogExporterResult:
                    return (RunSessionExpectedResult.NoResult, RunSessionResultOutput.DevNull);
                default:
                    // Any result type not listed above reaches this branch.
                    throw new NotSupportedException("Catalog entity can't be computed");
            }
        }

        /// <summary>
        /// Skipped for database-query items. For other items it asks the catalog service to check
        /// the project file against the requested parameter names, and throws on project file
        /// issues, non-assignable parameters, or any missing parameter.
        /// </summary>
        protected virtual async Task ValidateParameters(
            IServerSpace serverSpace,
            CatalogEntity catalogEntity,
            TStartOptions startOptions,
            StartupModule startupModule,
            CancellationToken token
        )
        {
            if (catalogEntity.ResultDetail is CatalogDatabaseQueryResult)
            {
                return;
            }

            var projPath = CatalogItemHelper
                .GetAbsoluteProjectPath(catalogEntity, serverSpace, _filePathMapper);

            // Deferred LINQ query; it is enumerated only when the catalog service reads it.
            var desiredParameters = startOptions.AlteredParameters.Select(p => p.Name);

            // With the default startup module, the entity's published parameter names are checked
            // as well, so the project must still declare them.
            if (startupModule.IsDefault())
            {
                desiredParameters = desiredParameters.Concat(catalogEntity.ParameterNames);
            }

            // Cancellation is checked only here, once before the service call.
            token.ThrowIfCancellationRequested();

            var validationResult = await _spaceCatalogService.ValidateCatalogProject(
                serverSpace,
                projPath,
                startupModule.name.AsNullableString(),
                desiredParameters
            );

            if (validationResult is CatalogProjectValidationResult.ProjectFileIssues issue)
            {
                throw new Exception(issue.Message);
            }

            if (validationResult is CatalogProjectValidationResult.NotAssignableParameters nonAssignable)
            {
                throw new Exception($"Entity is trying to assign non-assignable parameters: {string.Join(", ", nonAssignable.ParameterNames)}. Please, re-publish the project to fix this issue");
            }

            // Without a named startup module, altered names that the entity does not publish count
            // as missing; e.g. altered {a, b} with entity parameters {a} gives {b}, and if the
            // service also reports {c} the message lists b and c. With a named module only the
            // names reported by the service count.
            var missingParamsUnion =
                (startupModule.name.IsSome() ? new HashSet<string>() : startOptions.AlteredParameters.Select(p => p.Name).Where(p => !catalogEntity.ParameterNames.Contains(p)).ToHashSet());

            if (validationResult is CatalogProjectValidationResult.MissingParameters missingParameters)
            {
                foreach (var param in missingParameters.ParameterNames)
                {
                    missingParamsUnion.Add(param);
                }
            }

            if (missingParamsUnion.Any())
            {
                throw new Exception($"Entity or project is missing {string.Join(", ", missingParamsUnion)} parameters! " +
                                    $"Please, re-publish `{catalogEntity.DisplayName}` catalog item to update");
            }
        }
    }
}
