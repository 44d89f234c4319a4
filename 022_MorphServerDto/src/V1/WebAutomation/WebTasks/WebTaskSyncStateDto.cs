namespace Morph.Server.Dto.V1.WebAutomation.WebTasks
{
    /// <summary>
    /// Defines synchronization status of a WebTask.
    /// </summary>
    public enum WebTaskSyncStateDto
    {
        /// <summary>
        /// <para>
        /// External Web Task not found in Gateway.
        /// </para>
        /// <para>
        /// <b>Hint:</b> Gateway Project was published to Gateway incorrectly? 
        /// </para>
        /// </summary>
        Missing,
        
        /// <summary>
        /// <para>
        /// External Web Task the same as in the Gateway, Web Task interface may not match External Project interface
        /// though.
        /// </para>
        /// </summary>
        Synchronized,
        
        /// <summary>
        /// <para>
        /// Web Task does not have associated external project.
        /// </para>
        /// <para>
        /// <b>Hint:</b> Web Task corresponding Gateway Project was not published to Gateway? Or it was published to wrong Gateway?
        /// </para>
        /// </summary>
        NotPublished,
        
        /// <summary>
        /// <para>
        /// Web Task interface does not match the current interface of an external Web Task in the Gateway. Most likely
        /// Web Task was published before some parameter was added, removed or its bindings have been changed.
        /// </para>
        /// <para>
        /// <b>Hint:</b> Synchronize the Web Task.
        /// </para>
        /// </summary>
        OutOfSync,
        
        /// <summary>
        /// <para>
        /// Web Task synchronization is in progress.
        /// </para>
        /// </summary>
        Syncing,
        
        /// <summary>
        /// Web Task cannot be checked against the Gateway due to an error.
        /// </summary>
        GatewayRetrievalError
    }
}
