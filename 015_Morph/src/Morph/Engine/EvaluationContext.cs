using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine
{
    /// <summary>
    /// What an action sees while it runs: the model it belongs to, the run session's settings, the
    /// run's cancellation token, the licensed features and the name of the context the run stands in.
    /// </summary>
    [Serializable]
    public sealed partial class EvaluationContext
    {
        internal Model ModelValue;
        internal RunSessionConfig ConfigValue;
        internal CancellationToken TokenValue;
        internal LicenseFeatures FeaturesValue;
        internal string ContextNameValue;

        public EvaluationContext(Model model, RunSessionConfig config, CancellationToken cancellationToken, LicenseFeatures features, string contextName)
        {
            ModelValue = model;
            ConfigValue = config;
            TokenValue = cancellationToken;
            FeaturesValue = features;
            ContextNameValue = contextName;
        }

        /// <summary>Gets the model the action belongs to.</summary>
        public Model Model => ModelValue;

        /// <summary>Gets the model the action belongs to.</summary>
        public Model CurrentModel => ModelValue;

        /// <summary>
        /// Gets the model whose parameters resolve the texts of the action (pdiContext.lmTrace, as
        /// SearchFilter reads them).
        /// </summary>
        public Model pdiContext => ModelValue;

        /// <summary>
        /// Gets the model whose input dataset (DefaultDataset.Dataset) is what an Input action
        /// reads: the dataset a calling module handed in; None when the module runs on its own.
        /// </summary>
        public Model DefaultDataset => ModelValue;

        /// <summary>
        /// Gets the model whose parameters resolve the numbers of the action
        /// (metaDatasetNames.tableMain, as SlidingAggregator reads them).
        /// </summary>
        public Model metaDatasetNames => ModelValue;

        /// <summary>
        /// Gets the model a condition formula is parsed against (Formula.parseWithWarnings, as
        /// TableCondition reads it).
        /// </summary>
        public Model ParsingContext => ModelValue;

        /// <summary>Gets the run's cancellation token (CancellationToken, as SlidingAggregator reads it).</summary>
        public CancellationToken cancellationTokenForRun => TokenValue;

        /// <summary>Gets the project of the model.</summary>
        public Project Project => ModelValue.Project;

        /// <summary>Gets the parameters of the model's module.</summary>
        public ParameterCollection Parameters => ModelValue.Parameters;

        /// <summary>Gets the settings of the run session.</summary>
        public RunSessionConfig RunSessionConfig => ConfigValue;

        /// <summary>Gets the settings of the run session (RunSessionConfig, under the name the Pushover sender reads).</summary>
        public RunSessionConfig Jobs => ConfigValue;

        /// <summary>Gets the run's cancellation token, to be passed to drivers.</summary>
        public CancellationToken CancellationToken => TokenValue;

        /// <summary>Gets the features the licence grants to this run.</summary>
        public LicenseFeatures Features => FeaturesValue;

        /// <summary>Gets the name of the context the run stands in.</summary>
        public string ContextName => ContextNameValue;

        /// <summary>Sets the model's step count (steps run so far, iterations included).</summary>
        public void SetStepCount(int count)
        {
            ModelValue.StepCount.contents = count;
        }

        /// <summary>Counts one more step on the model.</summary>
        public void TickIteration()
        {
            SetStepCount(ModelValue.StepCount.contents + 1);
        }

        /// <summary>Counts the given number of steps on the model.</summary>
        public void TickIterations(int count)
        {
            SetStepCount(ModelValue.StepCount.contents + count);
        }

        /// <summary>
        /// The connector the action names, looked up among the shared connectors and the project's
        /// own; null when the action names none. Throws when the connector is not a T.
        /// </summary>
        public T GetConnector<T>(IActionWithDataConnector action) where T : DataConnectorBase
        {
            return action.DataConnectorDefinition.GetDataConnector<T>(ConfigValue.SharedConnectorSet, ModelValue.Project.DataConnectors, ModelValue.Parameters);
        }

        /// <summary>
        /// The connector the action names, looked up like <see cref="GetConnector{T}"/>.
        /// </summary>
        public T GetDataConnector<T>(IActionWithDataConnector action) where T : DataConnectorBase
        {
            return GetConnector<T>(action);
        }

        /// <summary>
        /// The connector the action names; throws when the action names none or it can't be found.
        /// </summary>
        public T RequireConnector<T>(IActionWithDataConnector action) where T : DataConnectorBase
        {
            T connector = GetConnector<T>(action);
            if (connector == null)
            {
                throw new Exception("The data connector \"" + action.DataConnectorDefinition.Name + "\" was not found.");
            }
            return connector;
        }

        /// <summary>
        /// The model against which global expressions (parameter values, validation rules) of the
        /// project are evaluated: the project's start module.
        /// </summary>
        public static Model GlobalExpressionContext(Project project)
        {
            return new Model(project.StartModule, FSharpList<Morph.CSContracts.Locations.ModuleLocation>.Empty);
        }
    }
}
