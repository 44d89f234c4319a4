namespace Morph.Engine.RunSession
{
    public partial class RunSession
    {
        /// <summary>
        /// Gets whether the run is in progress: started and not yet finished (running, cancelling
        /// or being forced to fail).
        /// </summary>
        public bool IsRunning
        {
            get { return StateValue.IsRunning || StateValue.IsCancelling || StateValue.IsForceFailing; }
        }
    }
}
