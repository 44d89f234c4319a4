/*
 * Fills metadata columns and builds dependency lists for groups, tables, actions and modules,
 * mostly by forwarding to shared overloads and to ModelDependencies queries. The module and table
 * dependency helpers take a Lazy<Model>, so the model is evaluated only on the first read of
 * Value, and later reads share that result. Each query's items are wrapped with
 * DependencyInfo.Create and returned as arrays. Parameter evaluation builds its own Model from the
 * module instead of using the lazy one.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Engine.Types;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Morph.Engine
{
    internal static partial class ProjectMetadata
    {
        /// <summary>
        /// Groups and tables go through the same shared-object routine, with dependency columns.
        /// </summary>
        private static void PopulateGroups(DependencyColumns dependencyColumns,
            DataConnectorCollection sharedConnectors, GroupMetadataColumns columns, Project p)
        {
            PopulateSharedObjectMetaData(sharedConnectors, dependencyColumns, columns, p);
        }

        private static void PopulateTables(DependencyColumns dependencyColumns,
            DataConnectorCollection sharedConnectors, TableMetadataColumns columns, Project p)
        {
            PopulateSharedObjectMetaData(sharedConnectors, dependencyColumns, columns, p);
        }

        /// <summary>
        /// Unlike groups and tables, actions use the overload without dependency columns.
        /// </summary>
        private static void PopulateActions(DataConnectorCollection sharedConnectors,
            ActionMetadataColumns columns, Project p)
        {
            PopulateSharedObjectMetaData(sharedConnectors, columns, p);
        }

        /// <summary>
        /// Reading evaluatedModel.Value here may trigger the model evaluation if no earlier helper
        /// has forced it.
        /// </summary>
        private static DependencyInfo[] CallDependenciesOfModule(Lazy<Model> evaluatedModel, Morph.CSContracts.Module m)
        {
            return ModelDependencies.GetCallsForModule(evaluatedModel.Value, m)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        /// <summary>
        /// Connector lookup also needs the shared connector collection alongside the evaluated
        /// model.
        /// </summary>
        private static DependencyInfo[] ConnectorDependenciesOfModule(DataConnectorCollection sharedConnectors,
            Lazy<Model> evaluatedModel, Morph.CSContracts.Module m)
        {
            return ModelDependencies.GetConnectorsForModule(sharedConnectors, evaluatedModel.Value, m)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        private static DependencyInfo[] PathDependenciesOfModule(Lazy<Model> evaluatedModel, Morph.CSContracts.Module m)
        {
            return ModelDependencies.GetPathsForModule(evaluatedModel.Value, m)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        private static DependencyInfo[] ProgramDependenciesOfModule(Lazy<Model> evaluatedModel, Morph.CSContracts.Module m)
        {
            return ModelDependencies.GetExternalProgramsForModule(evaluatedModel.Value, m)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        /// <summary>
        /// Table helpers mirror the module helpers and read the same lazily evaluated model.
        /// </summary>
        private static DependencyInfo[] CallDependenciesOfTable(Lazy<Model> evaluatedModel, Morph.CSContracts.Table t)
        {
            return ModelDependencies.GetCallsForTable(evaluatedModel.Value, t)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        private static DependencyInfo[] ConnectorDependenciesOfTable(DataConnectorCollection sharedConnectors,
            Lazy<Model> evaluatedModel, Morph.CSContracts.Table t)
        {
            return ModelDependencies.GetConnectorsForTable(sharedConnectors, evaluatedModel.Value, t)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        private static DependencyInfo[] PathDependenciesOfTable(Lazy<Model> evaluatedModel, Morph.CSContracts.Table t)
        {
            return ModelDependencies.GetPathsForTable(evaluatedModel.Value, t)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        private static DependencyInfo[] ProgramDependenciesOfTable(Lazy<Model> evaluatedModel, Morph.CSContracts.Table t)
        {
            return ModelDependencies.GetExternalProgramsForTable(evaluatedModel.Value, t)
                .Select(d => DependencyInfo.Create(d))
                .ToArray();
        }

        /// <summary>
        /// Needs no evaluated model: both directions come straight from the module and table.
        /// Dependencies in each direction are flagged differently, false for GetDependentOnTables
        /// and true for GetDependentTables.
        /// </summary>
        private static DependencyInfo[] TableDependenciesOfTable(Morph.CSContracts.Module m, Morph.CSContracts.Table t)
        {
            var dependentTables = ModelDependencies.GetDependentTables(m, t)
                .Select(d => DependencyInfo.Create(d, true))
                .ToArray();

            var dependentOnTables = ModelDependencies.GetDependentOnTables(t)
                .Select(d => DependencyInfo.Create(d, false))
                .ToArray();

            // The false-flagged entries come first. For example, two from GetDependentOnTables and
            // three from GetDependentTables give five entries, the first two flagged false.
            return dependentOnTables.Concat(dependentTables).ToArray();
        }

        /// <summary>
        /// Only reads the HasEvaluationError flag of an evaluated parameter info.
        /// </summary>
        private static bool HasEvaluationError(Parameters.EvaluatedParameterInfo info)
        {
            return info.HasEvaluationError;
        }

        /// <summary>
        /// Evaluates every parameter of the module against a newly built Model and maps each
        /// parameter name to its result. The value is an FSharpOption, so a parameter may map to
        /// None rather than a cell.
        /// </summary>
        private static IDictionary<string, FSharpOption<Cell>> EvaluatedParameters(Morph.CSContracts.Module m)
        {
            var evaluatedParameterCollection = Parameters.EvaluateWithInfos(new Model(m));
            var nameCellPairs = evaluatedParameterCollection
                .Select(pair => new Tuple<string, FSharpOption<Cell>>(pair.Parameter.Name, pair.Parameter.Result));
            // The F# dict helper turns the name and result pairs into an IDictionary.
            return ExtraTopLevelOperators.CreateDictionary(nameCellPairs);
        }

        /// <summary>
        /// Delegates wrapping of a name in curly braces to StringUtil.
        /// </summary>
        private static string InCurlyBraces(string name)
        {
            return StringUtil.InCurlyBraces(name);
        }
    }
}
