namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Metrics defined for each client are countable quantities that pertain to statistics.
    /// </summary>
    public enum Metric
    {
        /// <summary>
        /// No value specified
        /// </summary>
        None = 0,

        #region WebHook POP related metrics
        /// <summary>
        /// Per WebHook counter measuring number of pop attempts in a given period.
        /// </summary>
        ApiCallPollPop = 1,
        
        /// <summary>
        /// Per WebHook counter measuring number of peek attempts in a given period.
        /// </summary>
        ApiCallPollPeek = 2,

        /// <summary>
        /// Per API Client counter measuring number of pop attempts in a given period.
        /// </summary>
        ApiCallLastPollPop = 3,

        /// <summary>
        /// Per WebHook that counts quantity of messages processed within a period.
        /// </summary>
        MessageProcess = 4,
        #endregion         

        #region Non-routed WebHooks related metrics
        /// <summary>
        /// Timestamp when last message was added by any webhook for a client.
        /// </summary>
        MessageLastPush = 5,
        #endregion

        #region WebTasks metrics
        /// <summary>
        /// Counts behind the WebTaskResponse metrics: active executions, the last 24 hours and the
        /// last 30 days.
        /// </summary>
        WebTaskExecutionActive = 6,
        WebTaskExecution24h = 7,
        WebTaskExecution30d = 8,
        #endregion
    }
}
