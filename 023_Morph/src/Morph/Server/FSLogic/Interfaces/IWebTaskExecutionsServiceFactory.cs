namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Makes the web task executions service over the web tasks service of a space (the web automation
    /// orchestrator calls it once the web tasks service is initialised).
    /// </summary>
    public interface IWebTaskExecutionsServiceFactory
    {
        IWebTaskExecutionsService CreateNew(IWebTasksService webTasksService);
    }
}
