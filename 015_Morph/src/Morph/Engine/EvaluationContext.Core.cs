namespace Morph.Engine
{
    /// <summary>
    /// The names under which runners of the engine read the model of the context.
    /// </summary>
    public sealed partial class EvaluationContext
    {
        /// <summary>Gets the model of the action (Model, under the name ExternalProgram reads).</summary>
        public Model currentLocation => ModelValue;

        /// <summary>
        /// Gets the model whose project and parameters resolve the paths of the action (ds.dsProvider,
        /// ds.dsInterpreter, as ExcelCommand reads them).
        /// </summary>
        public Model ds => ModelValue;

        /// <summary>Gets the run's cancellation token (CancellationToken, under the name the test action runner reads).</summary>
        public System.Threading.CancellationToken Ct => TokenValue;

        /// <summary>Gets the project of the model (Project, under the name the test action runner reads).</summary>
        public Morph.CSContracts.Project CSharpCompatProject => ModelValue.Project;

        /// <summary>
        /// Gets the run's session config, whose Member the test action runner reads the shared connectors by.
        /// </summary>
        public RunSessionConfig DataConnectorsLock => ConfigValue;

        /// <summary>Gets the version of the engine that runs the action (its assembly's version).</summary>
        public string EngineVersion => typeof(EvaluationContext).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Reports the progress of the model: sets its step count to the given value (SetStepCount).
        /// </summary>
        public void raiseProgress(int progress)
        {
            SetStepCount(progress);
        }
    }
}
